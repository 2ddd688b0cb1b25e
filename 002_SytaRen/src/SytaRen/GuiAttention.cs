/*
 * An icon for one resolved attention item, with a count badge and an optional hide button.
 * SetAttention stores the item and derives an icon key from its type id. SetTexture then loads the
 * default or disabled small sprite for that key, depending on the active flag, and sizes both the
 * RectTransform and the LayoutElement to the sprite's pixel size. The hide button raises
 * OnAttentionHide with the stored attention, and it appears on hover only when the icon is
 * hidable.
 */
using SytaRen.AttentionPatterns;
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SytaRen
{
	[ResourcePath("Instantiate/General/Attention")]
	public class GuiAttention : MonoBehaviour
	{
		[Inject]
		public EventManager EventManager { private get; set; }
		[SerializeField]
		private Image icon = null;
		[SerializeField]
		private Button hideButton = null;
		[SerializeField]
		private TMP_Text countLabel = null;

		private ResolvedAttention attention = null;
		private Button button;
		private bool active = true;
		private bool hidable = false;
		private string textureName;

		void Awake()
		{
			button = GetComponent<Button>();
		}

		void Start()
		{
			// GetAttention is read at click time, so the hide event carries whichever attention is
			// stored at that moment.
			onHideClick.AddListener(() =>
				this.EventManager.TriggerEvent(EventManager.Event.OnAttentionHide, this, GetAttention())
			);
		}

		void Update()
		{
		}

		public Button.ButtonClickedEvent onClick
		{
			get { return button.onClick; }
		}

		public void SetAttention(ResolvedAttention att)
		{
			attention = att;
			SetAttentionPattern(att.Attention.TypeId);
		}

		public void SetAttentionPattern(long pattern)
		{
			textureName = SessionUtils.GetAttentionIconKey(pattern);
			SetTexture();
		}

		public ResolvedAttention GetAttention()
		{
			return attention;
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public bool IsShowing()
		{
			// activeSelf reports this object's own flag, even when a parent is inactive.
			return gameObject.activeSelf;
		}

		public void SetActive(bool active)
		{
			this.active = active;
			SetTexture();
		}

		public bool IsActive()
		{
			return active;
		}

		public void ToggleButton(bool enabled)
		{
			// Disabling the Button component stops clicks, but the icon stays visible.
			button.enabled = enabled;
		}

		public void SetPreferredSize(float width, float height)
		{
			var layout = this.SecureComponent<LayoutElement>();
			layout.preferredWidth = width;
			layout.preferredHeight = height;
		}

		private Button.ButtonClickedEvent onHideClick
		{
			get
			{
				Awake();
				return hideButton.onClick;
			}
		}

		public void SetHidable(bool isHidable)
		{
			hidable = isHidable;
		}

		public void SetNumber(int number)
		{
			// Zero or negative numbers hide the count text, but the badge container is always
			// activated.
			countLabel.gameObject.SetActive(number > 0);
			countLabel.transform.parent.gameObject.SetActive(true);
			countLabel.text = number.ToString();
		}

		public void OnHover(bool isHover)
		{
			if (hidable)
			{
				hideButton.gameObject.SetActive(isHover);
			}
		}

		private void SetTexture()
		{
			//Sprites/insertion_of_a_word_small_default
			string extension = IsActive() ? "_small_default" : "_small_disabled";
			// For key K, an active icon loads "Sprites/K_small_default" and an inactive one loads
			// "Sprites/K_small_disabled".
			string textureResource = "Sprites/" + textureName + extension;
			Sprite sprite = Resources.Load<Sprite>(textureResource);
			if (sprite != null)
			{
				icon.SetSprite(sprite);
				RectTransform rt = GetComponent<RectTransform>();
				rt.sizeDelta = sprite.rect.size;
				SetPreferredSize(rt.sizeDelta.x, rt.sizeDelta.y);
			}
			else
			{
				// When no sprite is found, the previous icon and size stay unchanged.
				Debug.LogWarningFormat("No sprite with name \"{0}\" for image={1}", textureResource, icon.gameObject.name);
			}
		}
	}
}
