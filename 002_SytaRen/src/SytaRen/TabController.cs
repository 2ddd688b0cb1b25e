using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SytaRen
{
    /// <summary>
    /// Tabs of a screen: one button and one content a tab, the selected tab's content showing.
    /// onTabChanged is raised when a tab is selected, so the screen loads its data; selecting the
    /// shown tab again raises nothing unless the tab is dirty.
    /// </summary>
    public class TabController : MonoBehaviour
    {
        public class TabChangedEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private Button[] tabButtons = new Button[0];
        [SerializeField]
        private GameObject[] tabContents = new GameObject[0];
        [SerializeField]
        private Color colorSelected = Color.white;
        [SerializeField]
        private Color colorOther = Color.gray;

        private int selectedTab = 0;
        private HashSet<int> dirtyTabs = new HashSet<int>();
        private bool started = false;

        public TabChangedEvent onTabChanged { get; } = new TabChangedEvent();

        private void Start()
        {
            if (!started)
            {
                for (int i = 0; i < tabButtons.Length; i++)
                {
                    int index = i;
                    tabButtons[i].onClick.AddListener(() => SelectTab(index));
                }
                ShowSelected();
                started = true;
            }
        }

        public int GetSelectedTab()
        {
            return selectedTab;
        }

        public int GetTabCount()
        {
            return tabContents.Length;
        }

        public void SetTabText(int index, string text)
        {
            tabButtons[index].GetComponentInChildren<TMP_Text>().SetTextSafe(text);
        }

        public void SelectTab(int index)
        {
            Start();
            if (index == selectedTab && !dirtyTabs.Contains(index))
            {
                return;
            }
            selectedTab = index;
            dirtyTabs.Remove(index);
            ShowSelected();
            onTabChanged.Invoke(index);
        }

        /// <summary>
        /// Back to the first tab, which loads its data again.
        /// </summary>
        public void Reset()
        {
            dirtyTabs.Add(0);
            SelectTab(0);
        }

        /// <summary>
        /// Every tab loads its data again when it is next selected; the shown one at once.
        /// </summary>
        public void SetDirty()
        {
            dirtyTabs.UnionWith(Enumerable.Range(0, GetTabCount()));
            if (gameObject.activeInHierarchy)
            {
                SelectTab(selectedTab);
            }
        }

        private void ShowSelected()
        {
            for (int i = 0; i < tabContents.Length; i++)
            {
                tabContents[i].SetActive(i == selectedTab);
            }
            for (int i = 0; i < tabButtons.Length; i++)
            {
                tabButtons[i].GetComponentInChildren<TMP_Text>().color = i == selectedTab ? colorSelected : colorOther;
            }
        }
    }
}
