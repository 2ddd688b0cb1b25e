/*
 * Maps SessionInfo records to the cells of a sessions table and sorts them by column Id. Every
 * text cell is bold until the session is marked seen. Image cells show a rotating spinner while
 * the session is processing, a check mark when it is corrected, and a bin in the delete column.
 * Configuration, TimeLabels and Culture can only be set from outside and must be assigned before
 * cells are built. Sorting covers date, length, lix and corrected, and other columns go to the
 * base mapper. Building a cell for a column id the mapper does not know throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DG.Tweening;
using SytaRen.Extensions;
using SytaRen.Services;
using SytaRen.TransferModel.Enum;
using SytaRen.TransferModel.Session;
using SytaRen.Utilities;
using TMPro;
using UnityEngine;

namespace SytaRen.Table {
  public class SessionsTableDataMapper : BaseTableViewDataMapper<SessionInfo> {
    public Configuration Configuration { private get; set; }
    public string[] TimeLabels { private get; set; }
    public Sprite Check { private get; set; }
    public CultureInfo Culture { private get; set; }

    public override TableCellContents GetCellContents(SessionInfo session, TableViewColumn column) {
      // displays all 'unseen' values in bold
      FontStyles style = session.IsSeen ? FontStyles.Normal : FontStyles.Bold;

      switch (column.Id) {
        case "session":
          if (session.IsProcessed == SessionProcessed.Processing) {
            // Only sessions that are still Processing get the spinner; every other state falls
            // through to an empty cell.
            return new TableCellContents(Resources.Load<Sprite>("Sprites/TEMP_start_over"), DRASATORConstants.COLOR_GRAY_BGLOADING) {
              ImageSize = new Vector2(18f, 18f),
              ImageAnimation = AnimationUtils.BasicRotateAnimation
            };
          }

          return new TableCellContents();
        case "date":
          return new TableCellContents(session.GlobalStartTime.LocalDateTime.ToString(DRASATORConstants.TIMESTAMP_FORMAT_LOCALTIME, Culture), style, HorizontalAlignmentOptions.Center);
        case "time":
          // Length is rounded to whole seconds first, so 89.6 becomes 90 before TimeToText formats
          // it with TimeLabels.
          return new TableCellContents(PrimitiveUtils.TimeToText(Mathf.RoundToInt(session.LengthSeconds), TimeLabels), style, HorizontalAlignmentOptions.Right);
        case "text":
          // A missing Metadata gives an empty title instead of a null reference.
          return new TableCellContents(session.Book.Metadata != null ? session.Book.Metadata.Title : string.Empty, style, HorizontalAlignmentOptions.Center);
        case "lix":
          return new TableCellContents(session.Book.GetLixInt().ToString(), style, HorizontalAlignmentOptions.Center);
        case "wpm":
          // Sessions without eye tracking show "-". This value is formatted with
          // Configuration.LANGUAGE_CULTURE rather than the Culture property.
          return new TableCellContents(
            session.IsEyeTracked ? session.SeenWPM.ToLocalString(1, Configuration.LANGUAGE_CULTURE, false) : "-",
            style,
            HorizontalAlignmentOptions.Center
          );
        case "corrected":
          return session.IsCorrected
            ? new TableCellContents(Resources.Load<Sprite>("Sprites/btn_lastpage_check_default")) {
              ImageSize = new Vector2(32f, 32f)
            }
            : new TableCellContents();
        case "delete":
          // The bin sprite sits on white with zero alpha, so only the image shows.
          return new TableCellContents(
            Resources.Load<Sprite>("Sprites/garbage_bin_default"),
            Color.white.WithAlpha(0f)
          );
        default:
          throw new Exception($"The column {column} does not have data");
      }
    }

    public override IEnumerable<SessionInfo> Sort(IEnumerable<SessionInfo> data, TableViewColumn column, Sorting sorting) {
      // None keeps the incoming order unchanged.
      if (sorting == Sorting.None) {
        return data;
      }

      switch (column.Id) {
        case "date":
          return sorting == Sorting.Ascending ?
            data.OrderBy(session => session.GlobalStartTime.LocalDateTime) :
            data.OrderByDescending(session => session.GlobalStartTime.LocalDateTime);
        case "time":
          return sorting == Sorting.Ascending ?
            data.OrderBy(session => session.LengthSeconds) :
            data.OrderByDescending(session => session.LengthSeconds);
        case "lix":
          return sorting == Sorting.Ascending ?
            data.OrderBy(session => session.Book.GetLixInt()) :
            data.OrderByDescending(session => session.Book.GetLixInt());
        case "corrected":
          // false sorts before true, so ascending lists uncorrected sessions first.
          return sorting == Sorting.Ascending ?
            data.OrderBy(session => session.IsCorrected) :
            data.OrderByDescending(session => session.IsCorrected);
        default:
          return base.Sort(data, column, sorting);
      }
    }
  }
}
