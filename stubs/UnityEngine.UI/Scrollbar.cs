// Stand-in for Unity's UI (plain, headless): a scroll bar; holds its handle size as a fraction of the track.
namespace UnityEngine.UI
{
	public class Scrollbar : Selectable
	{
		[SerializeField]
		private float m_Size = 0.2f;

		public float size
		{
			get { return m_Size; }
			set { m_Size = Mathf.Clamp01(value); }
		}
	}
}
