/*
 * Turns BookInfo records into table cells and sorts them, choosing the column by its string Id.
 * GetCellContents builds the text or checkbox image for one book in one column, and Sort reorders
 * the books for a clicked column. Both read the shared SelectedBooks set, so adding or removing a
 * book id there changes both its checkbox sprite and its position when sorted by "valg". An
 * unknown Id gets a placeholder cell, and unknown columns use base sorting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.TransferModel.Book;
using UnityEngine;

namespace SytaRen.Table {
  public class BookTableDataMapper : BaseTableViewDataMapper<BookInfo> {
    public HashSet<long> SelectedBooks { get; set; }
    /// <summary>
    /// Decides for each book whether its selection checkbox is drawn. This and SelectedBooks must
    /// be assigned before any "valg" cell is built or sorted.
    /// </summary>
    public Func<BookInfo, bool> BookAccessFilter;

    public override TableCellContents GetCellContents(BookInfo book, TableViewColumn column) {
      Color cellColor = DRASATORConstants.COLOR_TABLE_CELL;

      switch (column.Id) {
        case "title":
          return new TableCellContents(book.Metadata.Title, cellColor);
        case "lix":
          return new TableCellContents(book.GetLixInt().ToString(), cellColor);
        case "ord":
          return new TableCellContents(book.Metadata.WordCount.ToString(), cellColor);
        case "lydrethed":
          // The "0" format rounds to a whole number, so 42.6 is shown as "43%".
          return new TableCellContents(
            $"{book.GetWordTypePercent("wordtype.defaultsound"):0}%",
            cellColor
          );
        case "valg":
          // A book the filter rejects gets an empty cell, so it has no checkbox.
          if (!BookAccessFilter(book)) {
            return new TableCellContents();
          }

          string sprite = SelectedBooks.Contains(book.Id)
            ? "Sprites/checkbox_checked"
            : "Sprites/checkbox_unchecked";
          return new TableCellContents(Resources.Load<Sprite>(sprite), Color.white) {
            ImageSize = new Vector2(25f, 25f),
          };
        default:
          return new TableCellContents("Unknown column");
      }
    }

    public override IEnumerable<BookInfo> Sort(IEnumerable<BookInfo> data, TableViewColumn column, Sorting sorting) {
      // Any sorting value other than Ascending takes the descending branch.
      switch (column.Id) {
        case "title":
          return sorting == Sorting.Ascending ?
            data.OrderBy(book => book.Metadata.Title) :
            data.OrderByDescending(book => book.Metadata.Title);
        case "lix":
          return sorting == Sorting.Ascending ?
            data.OrderBy(book => book.Metadata.Lix) :
            data.OrderByDescending(book => book.Metadata.Lix);
        case "ord":
          return sorting == Sorting.Ascending ?
            data.OrderBy(book => book.Metadata.WordCount) :
            data.OrderByDescending(book => book.Metadata.WordCount);
        case "lydrethed":
          return sorting == Sorting.Ascending ?
            data.OrderBy(book => book.GetWordTypePercent("wordtype.defaultsound")) :
            data.OrderByDescending(book => book.GetWordTypePercent("wordtype.defaultsound"));
        case "valg":
          // OrderBy on a bool puts false first, so ascending lists unselected books before
          // selected ones.
          return sorting == Sorting.Ascending ?
            data.OrderBy(book => SelectedBooks.Contains(book.Id)) :
            data.OrderByDescending(book => SelectedBooks.Contains(book.Id));
        default:
          return base.Sort(data, column, sorting);
      }
    }
  }
}
