/*
 * Header cell for a column that shows the header contents, an optional checkbox in its image, and
 * an arrow rotated to the current sort direction. A click on a sortable header cycles the
 * direction and reports the column index and new direction through OnSortingChanged; clicks on the
 * checkbox go to OnToggleClicked. Initialize must run before UpdateContents, SetSorting or any
 * click, because each of them reads the stored column.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SytaRen.Table
{
    public class TableViewHeaderCell : TableViewCell
    {
        [SerializeField]
        private Transform sortingIndicator;
        /// <summary>
        /// Setting this property also updates the arrow, so code should set it instead of _sorting.
        /// </summary>
        public Sorting Sorting { 
            get { return _sorting; }
            set { _sorting = value; ShowSortingIndicator(); }
        }

        private TableViewColumn _column;
        public UnityEvent<int, Sorting> OnSortingChanged;
        public UnityEvent<int> OnToggleClicked;
        
        Sorting _sorting = Sorting.None;

        protected override void Awake()
        {
            base.Awake();
            // The arrow stays hidden until a direction is set.
            sortingIndicator.gameObject.SetActive(false);
        }

        public void Initialize(TableViewColumn column)
        {
            _column = column;
            
            // Both branches need a Button component on the image object.
            if(_column.HeaderToggle){
                // Toggle is always visible
                this.image.gameObject.SetActive(true);
                this.image.raycastTarget = true;
                
                this.image.GetComponent<Button>().onClick.AddListener(OnToggleClick);
            } else{
                // Disable this button
                this.image.GetComponent<Button>().enabled = false;
                this.image.raycastTarget = false;
                // Since the arrow is gone - move toggle value towards left
                if(this.Sorting == Sorting.None){
                    // The image is shifted left only when the column is unsorted at
                    // initialization.
                    this.image.GetComponent<RectTransform>().anchoredPosition = new Vector2(-3f, 0f);
                }
            }

            this.UpdateContents();
        }

        internal override void SetContents(TableCellContents contents)
        {
            base.SetContents(contents);
            
            // Pointing the button at the image makes its color transitions act on the image for
            // image headers.
            if (button != null && contents.Image != null)
            {
                button.targetGraphic = image;
            }

            if (image != null)
            {
                // The image is reset to white after the base call, so a color in the header
                // contents never tints a header image.
                image.color = Color.white;
            }
        }

        public void UpdateContents()
        {
            this.SetContents(_column.HeaderContents);
            
            // If there's a toggle on the header, we need to display if it is checked or not
            if(_column.HeaderToggle){
                // Deal with the checkbox
                this.image.gameObject.SetActive(true);
                // Replaces any header image with the checked or unchecked checkbox sprite, chosen
                // by ToggleValue and loaded from Resources on each call.
                string SpritePath = _column.ToggleValue ? "Sprites/checkbox_checked" : "Sprites/checkbox_unchecked";
                this.image.sprite = Resources.Load<Sprite>(SpritePath);
            }
        }

        /// <summary>
        /// Unlike a click, this applies the given direction as is, including None, and still
        /// notifies listeners.
        /// </summary>
        internal void SetSorting(Sorting sorting)
        {
            Sorting = sorting;
            OnSortingChanged.Invoke(_column.Index, Sorting);
        }

        private void OnToggleClick()
        {
            OnToggleClicked.Invoke(_column.Index);
        }

        protected override void Button_OnClick()
        {
            if (_column.Sortable)
            {
                // None and Descending both lead to Ascending, and Ascending leads to Descending,
                // so a click never returns a column to unsorted.
                switch (Sorting)
                {
                    case Sorting.Ascending:
                        Sorting = Sorting.Descending;
                        break;
                    case Sorting.Descending:
                        Sorting = Sorting.Ascending;
                        break;
                    case Sorting.None:
                        Sorting = Sorting.Ascending;
                        break;
                }

                OnSortingChanged.Invoke(_column.Index, Sorting);
            }
            // OnClick fires on every header click, whether or not the column is sortable.
            base.Button_OnClick();
        }

        private void ShowSortingIndicator()
        {
            switch (_sorting)
            {
                case Sorting.Ascending:
                    sortingIndicator.gameObject.SetActive(true);
                    sortingIndicator.rotation = Quaternion.identity;
                    break;
                case Sorting.Descending:
                    sortingIndicator.gameObject.SetActive(true);
                    sortingIndicator.rotation = Quaternion.Euler(0f, 0f, 180f);
                    break;
                case Sorting.None:
                    sortingIndicator.gameObject.SetActive(false);
                    break;
            }
        }
    }
}
