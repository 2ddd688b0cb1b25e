// Stand-in for Unity's event system (plain, headless): the base behaviour of the UI components, with the
// lifecycle messages as overridable methods.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake()
		{
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		/// <summary>
		/// True while the behaviour is enabled and its game object is active in the hierarchy.
		/// </summary>
		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}
