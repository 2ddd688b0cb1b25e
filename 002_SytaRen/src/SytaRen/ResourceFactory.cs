/*
 * A Zenject placeholder factory for MonoBehaviour types, plus an attribute that names the resource
 * path each such type uses; GetResourcePath reads that attribute off the type.
 */
using UnityEngine;
using System.Linq;
using Zenject;
using System.Reflection;

namespace SytaRen
{
    public class ResourceFactory<TValue> : PlaceholderFactory<TValue> where TValue : MonoBehaviour 
    {
	
        public static string GetResourcePath()
        {
            // Only an attribute declared on TValue itself counts, since inherit is false; a type
            // without one makes this throw.
            var attribute = typeof(TValue).GetCustomAttributes(typeof(ResourcePathAttribute), false).FirstOrDefault() as ResourcePathAttribute;
            if(attribute == null)
            {
                    throw new MissingReferenceException("FactoryMonoBehaviour " + typeof(TValue).ToString() + "is missing the FactoryDefaultPath attribute");
            }

            return attribute.Path;
        }
    }

    public class ResourcePathAttribute : System.Attribute
    {
        public string Path { get; set; }
        
        public ResourcePathAttribute(string path)
        {
            this.Path = path;
        }
    }

}
