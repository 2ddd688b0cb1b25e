using System.Linq;
using SytaRen.TransferModel.Session;

namespace SytaRen
{
	public static class SessionUtils
	{
		/// <summary>
		/// The sprite key of an attention type: its name key with dots made underscores, e.g.
		/// "attention_image" for type 1. A type with no name gets "attention_" and its id.
		/// </summary>
		public static string GetAttentionIconKey(long typeId)
		{
			AttentionType type = AttentionType.AttentionTypesFactory().FirstOrDefault(t => t.Id == typeId);
			return (type?.NameKey ?? "attention." + typeId).Replace('.', '_');
		}
	}
}
