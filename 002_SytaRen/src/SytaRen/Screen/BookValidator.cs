/*
 * Walks through a list of books to check their layout, opening each book and stepping through
 * every page. It waits, frame by frame, for the selection screen, then takes the book list from a
 * JSON file in the working directory if one exists, or from the selection screen, which it then
 * saves to that file. Each book is opened from the end of the list, paged through until its end
 * page and closed with a back event; after each book the shortened list is saved. So a run that
 * stops can pick up where it left off. Page-change and layout-flaw events set flags that the
 * coroutine polls.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SytaRen.Components.Page;
using SytaRen.Screen.Controller;
using SytaRen.TransferModel.Book;
using Newtonsoft.Json;
using UnityEngine;

namespace SytaRen.Screen
{
    public class BookValidator : MonoBehaviour
    {
        public EventManager EventManager;
        public IScreenController ScreenController;

        /// <summary>
        /// Written by the event handlers and read by the polling loops in StartValidation.
        /// </summary>
        IPage currentPage = null;
        bool pageChanged = false;
        bool layoutFlawDetected = false;

        public void StartValidating()
        {
            StartCoroutine(StartValidation());
        }

        public IEnumerator StartValidation()
        {
            // Subscriptions come before any transition so that no page change is missed.
            EventManager.SubscribeTo(EventManager.Event.OnPageChanged, OnPageChanged);
            EventManager.SubscribeTo(EventManager.Event.OnLayoutFlawDetected, OnLayoutFlawDetected);

            // The screen is read here and again each frame until it is the active selection
            // screen.
            IGuiScreen bookSelectionGui = ScreenController.GetCurrentScreen();
            // Wait until this is the current guiscreen
            while (!(bookSelectionGui is GuiBookSelection) || !((bookSelectionGui as MonoBehaviour).gameObject.activeSelf))
            {
                yield return null;
                bookSelectionGui = ScreenController.GetCurrentScreen();
            }

            GuiBookSelection bookSelection = bookSelectionGui as GuiBookSelection;

            List<BookInfo> books;
            // An existing list file means an earlier run was cut short; only the books still in it
            // are checked.
            if (File.Exists("BookList.json"))
            {
                Debug.Log("There is a book list, continue validating");
                books = JsonConvert.DeserializeObject<List<BookInfo>>(
                    File.ReadAllText("BookList.json")
                );
            }
            else
            {
                Debug.Log("Grabbing Book list from User and starting to Validate");
                books = new List<BookInfo>(bookSelection.Books);
                // Saved at once, so an interrupted first run can still resume.
                File.WriteAllText("BookList.json", JsonConvert.SerializeObject(books));
            }

            while (books.Count > 0)
            {
                // Works from the end of the list, matching the RemoveAt of the last item after
                // each book.
                BookInfo book = books[books.Count - 1];

                Debug.Log("Waiting for BookSelection");
                // Wait until this is the current guiscreen
                while (!(bookSelectionGui is GuiBookSelection) || !((bookSelectionGui as MonoBehaviour).gameObject.activeSelf))
                {
                    yield return null;
                }

                yield return null;
                Debug.Log("Load Book: " + book.Id);

                // Flags are cleared before the transition so only events caused by this book
                // count.
                pageChanged = false;
                layoutFlawDetected = false;
                // Opens the book at page 0 through a transition event.
                EventManager.TriggerEvent(EventManager.Event.InvokeTransition,
                    this,
                    GuiBookSelection.TransitionValidateBook(bookSelection.GetReadingBundle(), book, 0)
                );

                // Waits for the first page-change event from the newly opened book.
                while (!pageChanged)
                {
                    yield return null;
                }

                yield return null;

                Debug.Log("Loop Pages: " + book.Id);
                GuiBook currentClientBook = ScreenController.GetCurrentScreen() as GuiBook;

                // Advances one page at a time; each step waits for a page-change event, then for
                // that page to finish loading.
                while (!currentClientBook.IsEndPage(currentClientBook.GetPage()))
                {
                    pageChanged = false;
                    Debug.Log("Next Page: " + (currentClientBook.GetPage() + 1));
                    currentClientBook.SetPage(currentClientBook.GetPage() + 1);

                    while (!pageChanged)
                    {
                        yield return null;
                    }

                    // currentPage is the sender of the last page-change event, set in
                    // OnPageChanged.
                    while (!currentPage.IsFullyLoaded())
                    {
                        yield return null;
                    }

                    // After a layout flaw three more frames pass before the flag is cleared for
                    // the next page.
                    if (layoutFlawDetected)
                    {
                        yield return null;
                        yield return null;
                        yield return null;

                        layoutFlawDetected = false;
                    }

                    currentPage = null;
                    yield return null;
                }

                Debug.Log("Go back");
                // Leaves the book; the loop then waits until the selection screen is current
                // again.
                EventManager.TriggerEvent(EventManager.Event.OnBack);
                // Wait until GuiBookSelection is CurrentScreen
                while (!(ScreenController.GetCurrentScreen() is GuiBookSelection))
                {
                    yield return null;
                }

                bookSelection = ScreenController.GetCurrentScreen() as GuiBookSelection;
                // The finished book is dropped and the list saved, so a restart skips it.
                books.RemoveAt(books.Count - 1);
                File.WriteAllText("BookList.json", JsonConvert.SerializeObject(books));
            }

            Debug.Log("Finished Validating");

            // The outer loop only ends on an empty list, so the resume file is removed after a
            // complete run.
            if (books.Count == 0)
            {
                File.Delete("BookList.json");
            }
        }

        void OnLayoutFlawDetected(MonoBehaviour obj, object data)
        {
            layoutFlawDetected = true;
        }

        private void OnPageChanged(MonoBehaviour obj, object data)
        {
            // Stays null when the sender is not an IPage.
            currentPage = obj as IPage;
            pageChanged = true;
        }
    }
}
