using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SytaRen.TransferModel.Extensions;

namespace SytaRen.TransferModel.Session
{
	/// <summary>
	/// Enthält geteilte Daten, die in unterschiedlichen Attention-Arten
	/// vorhanden sein können.
	/// </summary>
	public abstract class Attention : IIdentity
	{
		/// <summary>
		/// Die einzigartige Nummer dieses Attentions.
		/// </summary>
		[JsonProperty(PropertyName="id")]
		public long Id { get; set; }

		/// <summary>
		/// Die ID der Session (des Lesevorgangs), zu dem dieses Attention gehört.
		/// </summary>
		[JsonProperty(PropertyName="session_id")]
		public long SessionId { get; set; }

		/// <summary>
		/// Die ID des Attention-Typs.
		/// </summary>
		[JsonProperty(PropertyName="type_id")]
		public long TypeId { get; set; }

		/// <summary>
		/// Die Stärke dieses Attention.
		/// </summary>
		[JsonProperty(PropertyName="strength")]
		public float Strength { get; set; }

		/// <summary>
		/// Die mit diesem Attention verbundenen Notizen. Diese werden ebenfalls 
		/// in der Datenbank gespeichert.
		/// 
		/// Es können auch mehrere Notizen abgelegt werden. Dafür können diese verschiedene
		/// Schlüssel haben. Welche Schlüssel-Werte vorhanden sind, hängt von dem Typ des
		/// Attentions ab und kann auch hier erfragt werden.
		/// </summary>
		[JsonProperty(PropertyName="notes")]
		public Dictionary<long, String> Notes { get; set; }

		/// <summary>
		/// Gibt an, ob dieser Wert als versteckt markiert ist und damit vor dem Zuschauerbildschirm ausgeblendet werden soll.
		/// </summary>
		[JsonProperty(PropertyName="hidden")]
		public bool Hidden { get; set; }

		/// <summary>
		/// Gets or sets whether this value is manmade.
		/// </summary>
		[JsonProperty(PropertyName="manmade")]
		public bool Manmade { get; set; }

		/// <summary>
		/// Notes start as an empty dictionary, so a new attention can take notes before it is
		/// serialized.
		/// </summary>
		public Attention()
		{
			Manmade = false;
			Notes = new Dictionary<long, String>();
		}

		/// <summary>
		/// Attentions compare by Id alone, so unsaved ones that share the same Id count as equal.
		/// </summary>
		public override bool Equals (object obj)
		{
			return this.IdentityEquals(obj);
		}

		/// <summary>
		/// Derives the hash code from Id.
		/// </summary>
		public override int GetHashCode ()
		{
			return Id.GetHashCode();
		}
	}
}
