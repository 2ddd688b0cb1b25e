// Stand-in for Unity's UI (plain, headless): a drop shadow effect on a graphic; holds its offset, draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Shadow : UIBehaviour
	{
		[SerializeField]
		private Vector2 m_EffectDistance = new Vector2(1f, -1f);

		public Vector2 effectDistance
		{
			get { return m_EffectDistance; }
			set { m_EffectDistance = value; }
		}
	}
}
