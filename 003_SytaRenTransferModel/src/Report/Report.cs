using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SytaRen.TransferModel.Extensions;

namespace SytaRen.TransferModel.Report
{
    /// <summary>
    /// Facilitates server-client exchange of report design.
    /// </summary>
    public class Report : IIdentity
    {
        /// <summary>
        /// the identitiy of the report. It is particularly used to recognize it on the DB. Can be -1.
        /// </summary>
        [JsonIgnore]
        public long Id { 
            // Id is stored inside Info, which is why it is not serialised separately. Setting it
            // while Info is null throws.
            get => Info.Id;
            set => Info.Id = value;
        }

        /// <summary>
        /// Represents report information.
        /// </summary>
        [JsonProperty(PropertyName = "info")]
        public ReportInfo Info { get; set; }
        
        /// <summary>
        /// Data of the report owner
        /// </summary>
        [JsonProperty(PropertyName = "global_data")]
        public DataContent GlobalData { get; set; }

        /// <summary>
        /// Data dictionary of user reports
        /// </summary>
        [JsonProperty(PropertyName = "user_data")]
        public Dictionary<long, DataContent> UserData { get; set; }
        
        /// <summary>
        /// Highest component id handed out so far.
        /// </summary>
        [JsonProperty(PropertyName = "comp_id_count")]
        public int CompIdCount { get; set; }

        public Report()
        {
            Info = new ReportInfo();
            UserData = new Dictionary<long, DataContent>();
            // GlobalData is left null here. Code that reads it must check for null.
            CompIdCount = 0;
        }
        
        public Report(long groupId, params long[] plannedReadingIds) : this()
        {
            // The constructor passes 0 as the id, which HasId treats as having no id.
            Info = new ReportInfo(0, groupId, plannedReadingIds);
        }
        
        public Report(DateTimeOffset dateStart, DateTimeOffset dateEnd, params long[] userIds) : this()
	    {
	        Info = new ReportInfo(0, dateStart, dateEnd, userIds);
	    }

        /// <summary>
        /// Calculates new index for the component.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // This applies only to data with no counter, where CompIdCount is 0. It seeds the
            // counter from the highest component id already present, so that new ids do not
            // collide with existing ones.
            if (GlobalData != null && GlobalData.Count > 0 && CompIdCount == 0)
            {
                CompIdCount = GlobalData.Components.Max(c => c.Id);
            }   
        }

        /// <summary>
        /// Returns whether the report has an id.
        /// </summary>
        public bool HasId()
        {
            // Ids of 0 and -1 both count as unassigned.
            return Id > 0;
        }

        /// <summary>
        /// Function that sets new component index.
        /// </summary>
        public int GetNewComponentId()
        {
            // Ids increase by one from the current maximum. For example, a counter of 5 gives the
            // new id 6 and stores 6. Ids are never reused.
            int newId = CompIdCount + 1;
            CompIdCount = newId;
            return newId;
        }

        public override bool Equals(object obj)
        {
            return this.IdentityEquals(obj);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// User content that is ready to render.
        /// </summary>
        public class DataContent
        {
            /// <summary>
            /// List of components in the report
            /// </summary>
            [JsonProperty(PropertyName = "components")]
            public List<ComponentData> Components { get; set; }
            
            /// <summary>
            /// Number of compontents in the report.
            /// </summary>
            [JsonIgnore]
            public int Count { get => Components.Count; }

            public DataContent()
            {
                Components = new List<ComponentData>();
            }
        }

        /// <summary>
        /// Holds information about a component and report content.
        /// </summary>
        public class ComponentData
        {
            /// <summary>
            /// Represents the index of the component
            /// </summary>
            [JsonProperty(PropertyName = "global_index")]
            public int Id { get; set; }

            /// <summary>
            /// The type of the component.
            /// </summary>
            [JsonProperty(PropertyName = "comp_type")]
            public ReportComponentType ComponentType { get; set; }

            /// <summary>
            /// Shown or hidden component.
            /// </summary>
            [JsonProperty(PropertyName = "hidden")]
            public bool? Hidden { get; set; }

            /// <summary>
            /// parameters related to the component
            /// </summary>
            [JsonProperty(PropertyName = "component_config")]
            public object ComponentConfig { get; set; }
            
            /// <summary>
            /// "name" => data pairs of the report.
            /// </summary>
            [JsonProperty(PropertyName = "element_data")]
            public Dictionary<string, object> ElementData { get; set; }
            
            /// <summary>
            /// Hiding values of indiviadual element in a report.
            /// </summary>
            [JsonProperty(PropertyName = "element_hidden")]
            public Dictionary<string, bool> ElementHidden { get; set; }

            /// <summary>
            /// Components are created with empty element maps. Hidden stays null, which leaves "not
            /// specified" distinct from false.
            /// </summary>
            public ComponentData()
            {
                ElementData = new Dictionary<string, object>();
                ElementHidden = new Dictionary<string, bool>();
            }

            /// <summary>
            /// Names of the elements this component holds data or a hidden flag for.
            /// </summary>
            public IEnumerable<string> GetMentionedElements()
            {
                return ElementHidden.Keys.Union(ElementData.Keys).ToList();
            }
        }
    }
}
