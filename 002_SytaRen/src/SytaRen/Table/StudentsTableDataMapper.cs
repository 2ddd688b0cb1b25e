/*
 * Maps UserStats rows to cells and sorting for a students table, choosing columns by position
 * rather than by Id. Hidden students are drawn at half alpha, and students with changes are drawn
 * in bold. The last column shows the Show or Hide sprite, and both must be assigned from outside.
 * Negative WPM values mean no data and are printed as "-".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SytaRen.Extensions;
using SytaRen.TransferModel.User;
using TMPro;
using UnityEngine;

namespace SytaRen.Table {
  public class StudentsTableDataMapper : BaseTableViewDataMapper<UserStats> {
    public CultureInfo Culture { private get; set; }
    public Sprite Hide { get; set; }
    public Sprite Show { get; set; }

    public override TableCellContents GetCellContents(UserStats item, TableViewColumn column) {
      Color nameColor = item.IsVisible ? DRASATORConstants.COLOR_TABLE_CELL : DRASATORConstants.COLOR_TABLE_CELL.WithAlpha(0.5f);
      FontStyles style = item.HasChanges ? FontStyles.Bold : FontStyles.Normal;

      switch (column.Index) {
        case 0:
          return new TableCellContents(item.User.FullName, nameColor, style);
        case 1:
          return new TableCellContents(item.User.InstitutionGroups.FirstOrDefault()?.Name ?? "", nameColor, style);
        case 2:
          return new TableCellContents(FormatWpm(item.SeenWPM), nameColor, style);
        case 3:
          return new TableCellContents(FormatWpm(item.PresentedWPM), nameColor, style);
        case 4:
          // When there is no last session, the cell text is null.
          return new TableCellContents(item.LastSession?.LocalDateTime.ToString(DRASATORConstants.TIMESTAMP_FORMAT_LOCALTIME, Culture), nameColor, style);
        case 5:
          return new TableCellContents(
            item.IsVisible ?
              Show : // Eye Visible
              Hide, // Eye Hidden
            DRASATORConstants.COLOR_PLOT_TITLE.WithAlpha(0f)
          );
        default:
          throw new Exception($"The column {column} does not have data");
      }
    }

    public override IEnumerable<UserStats> Sort(IEnumerable<UserStats> data, TableViewColumn column, Sorting sorting) {
      if (sorting == Sorting.None) {
        return data;
      }

      // Only the two WPM columns and the last-session column are sorted here; name, group and
      // visibility fall to the base mapper.
      switch (column.Index) {
        case 2:
          return sorting == Sorting.Ascending ?
            data.OrderBy(userStats => userStats.SeenWPM) :
            data.OrderByDescending(userStats => userStats.SeenWPM);
        case 3:
          return sorting == Sorting.Ascending ?
            data.OrderBy(userStats => userStats.PresentedWPM) :
            data.OrderByDescending(userStats => userStats.PresentedWPM);
        case 4:
          // Null LastSession values come before any date when ascending, because nullable
          // comparison treats null as the smallest value.
          return sorting == Sorting.Ascending ?
            data.OrderBy(userStats => userStats.LastSession?.LocalDateTime) :
            data.OrderByDescending(userStats => userStats.LastSession?.LocalDateTime);
        default:
          return base.Sort(data, column, sorting);
      }
    }

    /// <summary>
    /// For example, -1 gives "-", while 12.34 is formatted with Culture through ToLocalString.
    /// </summary>
    private string FormatWpm(float number) => number < 0f ? "-" : number.ToLocalString(1, Culture, false);
  }
}
