/*
 * Shows a student's default reading settings for the selected institution, with a summary text, up
 * to five book covers and an edit button. SetUser and SetDirty only raise a flag, and the next
 * Update starts a loading task that fetches the institution's books and the user's settings.
 * StudentProfileLoaded fills in missing settings, drops book options that no longer exist and
 * renders the result. Edit opens a reading-settings wizard. Its result is shown at once and then
 * saved, and a successful save triggers OnBack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Event = EventManager.Event;
using SytaRen.DI.Factories;
using SytaRen.Extensions;
using SytaRen.Loading;
using SytaRen.Screen;
using SytaRen.Screen.Wizard;
using SytaRen.Services;
using SytaRen.TransferModel.Book;
using SytaRen.TransferModel.Customer;
using SytaRen.TransferModel.Meta;
using SytaRen.TransferModel.Planning;
using SytaRen.TransferModel.User;
using SytaRen.Utilities.Extensions;
using SytaRen.Web;
using SmartLocalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace SytaRen {
    public class StudentProfilePanel : MonoBehaviour {

        [SerializeField] private TMP_Text labelHeader = null;
        [SerializeField] private TMP_Text labelDetails = null;
        [SerializeField] private Button btnEdit = null;
        [SerializeField] private TMP_Text labelEdit = null;
        [SerializeField] private TMP_Text labelExtra = null;

        private User user = null;
        private List<BookInfo> books = null;
        private UserSettings settings = null;
        /// <summary>
        /// Set by SetDirty and consumed in Update, so several calls within one frame lead to a
        /// single reload.
        /// </summary>
        private bool dirty = false;

        [Inject] public EventManager EventManager { private get; set; }
        [Inject] public ILoginManager Login { private get; set; } 
        [Inject] public IServerAPI Server { private get; set; }
        [Inject] public ReadingHelpFactory ReadingHelpFactory { private get; set; }
        [Inject] public Loading.LoadingTask.Factory TaskFactory { private get; set; }
        [Inject] public IToast Toast { private get; set; }

        void Awake() {

        }

        void Start() {
            labelHeader.SetText(LanguageManager.Instance.GetTextValue("student.sessions.profile"));
            labelEdit.SetText(LanguageManager.Instance.GetTextValue("main.edit"));
        }

        void Update() {
            if (dirty) {
                dirty = false;
                UpdateData();
            }
        }

        /// <summary>
        /// Removes the previous edit listener and content. Siblings of labelExtra are destroyed,
        /// which removes the cover images that SetReadingSettings adds under the same parent.
        /// </summary>
        public void Clear() {
            btnEdit.onClick.RemoveAllListeners();
            labelDetails.text = string.Empty;
            labelExtra.transform.ClearWhere(go => go != labelExtra.gameObject, true);
            labelExtra.gameObject.SetActive(false);
            var siblings = labelExtra.transform.GetSiblings();
            siblings.ForEach(t => Destroy(t.gameObject));
        }

        public void SetUser(User user) {
            this.user = user;
            SetDirty();
        }

        public void SetDirty() {
            dirty = true;
        }

        /// <summary>
        /// Books come from one job and settings from a parallel job. A settings failure is recorded
        /// as success with null settings, so a missing settings record leads to defaults rather
        /// than an error.
        /// </summary>
        private void UpdateData() {
            Clear();
            if (user == null) {
                Debug.LogWarningFormat("No user set before fetching of data.");
            }

            Institution curInst = Login.SelectedInstitution;

            LoadingTask task = TaskFactory.Create("GuiStudent.ShowProfile")
                .AddJob("GetBookInfosForInstitutions", t => t.Server.GetBookInfosForInstitutions(
                    new[] { curInst.Id },
                    (r, s) => t.MarkJobComplete<List<BookInfo>>("books", r, s),
                    (e, s) => t.MarkJobFailed()
                ))
                .AddParallelJob("GetUserSettings", (t, idx) => t.Server.GetUserSettings(user.Id, curInst.Id,
                        (r, s) => t.MarkJobComplete<UserSettings>("settings", r, s, idx),
                        (e, s) => t.MarkJobSuccess<UserSettings>("settings", null, idx)
                )
                ).SetOnComplete(StudentProfileLoaded);
            EventManager.TriggerEvent(Event.StartLoading, this, task);
        }

        private void StudentProfileLoaded(LoadingCarry carry, bool success) {
            // Unity's overloaded equality makes this == null true once the panel has been
            // destroyed while the task was still running.
            if (this == null || labelExtra == null || labelExtra.transform == null) {
                return;
            }

            // Any failure of the task is reported with the no-books toast.
            if (!success) {
                OnSettingsError();
                return;
            }

            books = carry.GetValue<List<BookInfo>>("books");

            settings = carry.GetValue<UserSettings>("settings");
            if (settings != null) {
                // The user object attached to the fetched settings replaces the one given to
                // SetUser.
                user = settings.User;
            }
            SecureSettingsValid(books);
            //remove non-existing options
            if (settings.DefaultReading.BookOptions != null) {
                List<long> nonexisted = settings.DefaultReading.BookOptions
                        .Where(l => !books.Any(b => b.Id == l)).ToList();
                if (nonexisted.Any()) {
                    settings.DefaultReading.BookOptions.RemoveAll(nonexisted.Contains);
                    Server.SaveUserSettings(settings);
                }
            }

            SetReadingSettings(settings.DefaultReading, books, OnReadingSettingsClicked);
        }

        private void OnReadingSettingsClicked() {
            CustomerPlan plan = Login.SelectedInstitution.Plan;
            // The wizard receives the current settings and book list. On completion it calls
            // OnReadingSettingsCompleted, and on error it shows the same no-books toast.
            var wizard = new ReadingSettingsWizardController(
                plan,
                settings.DefaultReading,
                books,
                OnReadingSettingsCompleted,
                OnSettingsError,
                Login.SelectedInstitution.AllowAccessToWebGlClient
            );
            EventManager.TriggerEvent(Event.OnShowWizard, this, wizard.GetWizardConfig());
        }

        private void OnSettingsError() {
            Toast.Show(LanguageManager.Instance.GetTextValue("error.reading.nobooks"));
        }

        private void OnReadingSettingsCompleted(ReadingSettings newReadingSettings) {
            // The new settings are displayed before the save finishes.
            settings.DefaultReading = newReadingSettings;
            SetReadingSettings(settings.DefaultReading, books, OnReadingSettingsClicked);
            OnUserSettingsCompleted(settings);
        }

        private void OnUserSettingsCompleted(UserSettings settings) {
            this.settings = settings;
            LoadingTask task = TaskFactory.Create("GuiStudent.OnUserSettingsCompleted")
                    .AddJob("SaveUserSettings", t => t.Server.SaveUserSettings(this.settings,
                            (r, s) => t.MarkJobSuccess(),
                            (e, s) => t.MarkJobFailed()
                    )
            )
                .SetOnComplete((_, ok) => {
                    // OnBack fires only after a successful save; on failure the panel stays and
                    // nothing is signalled.
                    if (ok) {
                        EventManager.TriggerEvent(Event.OnBack);
                    }
                });
            EventManager.TriggerEvent(Event.StartLoading, this, task);
        }

        /// <summary>
        /// Fills gaps in order: missing settings get the current user; missing default reading is
        /// built from a bundle with all books; empty book options become all book ids, or an empty
        /// list when books is null.
        /// </summary>
        private void SecureSettingsValid(List<BookInfo> books) {
            if (settings == null) {
                settings = new UserSettings {
                    User = user
                };
            }
            if (settings.DefaultReading == null) {
                settings.DefaultReading = new NextReadingBundle {
                    UserId = user.Id,
                    BookOptions = books
                }.GetReadingSettings();
            }
            if (settings.DefaultReading.BookOptions == null || settings.DefaultReading.BookOptions.IsEmpty()) {
                settings.DefaultReading.BookOptions = (books?.Select(b => b.Id) ?? new List<long>()).ToList();
            }
        }

        private void SetReadingSettings(ReadingSettings settings, IEnumerable<BookInfo> books, Action onEditClicked) {
            // Clears first because this also runs again after the wizard finishes.
            Clear();

            btnEdit.onClick.AddListener(onEditClicked.Invoke);

            string details = DRASATORUtils.GetReadingSettingsText(settings, books, ReadingHelpFactory.CreateAll());
            // The web reading text is added only if the institution allows the WebGL client and at
            // least one book is web-accessible.
            if (Login.SelectedInstitution.AllowAccessToWebGlClient
                && books.Any(b => b.IsWebAccessible)) {
                details += "\n" + DRASATORUtils.GetWebReadingSettingsText(settings, books, ReadingHelpFactory.CreateAll());
            }
            labelDetails.SetTextSafe(details);
            // Keeps only the selected books, in random order, so the covers shown vary between
            // refreshes.
            List<BookInfo> showBooks = books
                    .Where(b => settings.BookOptions.Contains(b.Id))
                    .Shuffle()
                    .ToList();

            // Example: 3 books show 3 covers; exactly 5 show all 5 with no label; 6 show 4 covers
            // and the label "+2", since 6 - 4 = 2.
            int number = showBooks.Count == 5 ? 5 : Mathf.Min(showBooks.Count, 4);
            for (int i = 0; i < number; i++) {
                Image cover = this.InstantiatePrefab<Image>("Instantiate/General/ImageShadow");
                cover.transform.SetParent(labelExtra.transform.parent, false);
                // Each cover image is created empty and filled when the server returns its sprite.
                Server.GetBookCover(showBooks[i].Id, (r, s) => OnCoverReceived(cover, r));
            }

            labelExtra.gameObject.SetActive(showBooks.Count > 5);
            if (showBooks.Count() > 5) {
                labelExtra.SetTextSafe($"+{showBooks.Count - 4}");
            }
            // Keeps the "+n" label after the cover images.
            labelExtra.transform.SetAsLastSibling();
        }

        private void OnCoverReceived(Image img, Sprite spr) {
            // Skips images destroyed before the cover arrived, for example by a later Clear. A
            // null sprite leaves the image unchanged.
            if (img != null && !img.Equals(null)) {
                if (spr != null) {
                    img.SetSprite(spr);
                    img.DOFadeImageIn(0.75f, Ease.InExpo);
                }
            }
        }
    }
}
