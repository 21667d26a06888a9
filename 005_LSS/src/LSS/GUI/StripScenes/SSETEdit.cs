/*
 * Scene-editor tool for dropping animations onto LED strips, selecting strips by click, Ctrl-click
 * or a dragged rectangle, and drawing drop highlights and the selection rectangle. Drop data
 * arrives as text in two forms: "libAnim:row;column" for a library animation, and
 * "stripAnim:index", which StartDragging produces from a strip in the edited scene. DragOver
 * stores the strip under the pointer in stripIndexOnDropOver, HighlightedStrip exposes it for
 * drawing, and Drop or DragLeave clears it. MouseDown starts a rectangle selection on empty space,
 * MouseMove grows it and MouseUp applies it and resets it. Selection and animation changes are
 * sent to context.ExecuteCommand as composite commands.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Enums;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LSS.GUI.StripScenes
{
  // tools in scene editor
  public class SSETEdit : SSETool
  {
    public SSETEdit()
    {
      OnInit();
    }

    /// <summary>
    /// Null while no compatible strip is under a drag; otherwise the workspace strip at
    /// stripIndexOnDropOver, looked up again on every read.
    /// </summary>
    public override LedStrip HighlightedStrip
    {
      get
      {
        if (stripIndexOnDropOver == -1)
          return null;

        return ApplicationController.GetInstance().Context.Workspace.GetStrip(stripIndexOnDropOver);
      }
    }

    /// <summary>
    /// Resets the rectangle-selection state before the base initialisation; OnDeinit does the same,
    /// and Unactivate resets it without calling the base.
    /// </summary>
    public override void OnInit()
    {
      selectedRect = new Avalonia.Rect(0, 0, 0, 0);
      selectingOverRect = false;

      base.OnInit();
    }

    public override void OnDeinit()
    {
      selectedRect = new Avalonia.Rect(0, 0, 0, 0);
      selectingOverRect = false;

      base.OnDeinit();
    }

    public override void Unactivate()
    {
      selectedRect = new Avalonia.Rect(0, 0, 0, 0);
      selectingOverRect = false;
    }

    /// <summary>
    /// A library-animation payload first clears any existing strip selection. The strip is then
    /// highlighted only if it lies under the pointer and can take the animation; every rejected
    /// case sets the index to -1 and redraws, so a stale highlight does not stay on screen.
    /// </summary>
    public override void DragOver(float x, float y, string dropData)
    {
      var ani = GetLibAnim(dropData)?.Animation;

      if (GetLibAnim(dropData) != null && ApplicationController.GetInstance().Context.SelectedStrips.Count > 0)
      {
        context.ExecuteCommand(
            new CompositeCommand
                (        
                new ChangeIndexCommand(-1),
                new CommandTarget(FrameAddress.Empty),
                new ClearSelectionCommand(),
                new SelectSelectionGroupAction(-1),
                true,
                "Unselect strip"
                ),
            true);
      }

      // When the payload is not a library animation, it is read as "stripAnim:index", the
      // animation of another strip in the edited scene.
      if (ani == null)
        ani = GetStripAnim(dropData);

      int stripId = GetObjectByMouse(x, y).Row;

      if (stripId == -1)
      {
        stripIndexOnDropOver = -1;
        editorContext.EditorWindow.Redraw();
        return;
      }

      LedStrip strip = ApplicationController.GetInstance().Context.Workspace.GetStrip(stripId);

      if (ani == null)
      {
        stripIndexOnDropOver = -1;
        editorContext.EditorWindow.Redraw();
        return;
      }

      // Only a digital animation on an analog strip is rejected; an analog animation over a
      // digital strip is accepted and converted in Drop.
      if (strip.IsAnalog && ani.IsDigital)
      {
        stripIndexOnDropOver = -1;
        editorContext.EditorWindow.Redraw();
        return;
      }

      stripIndexOnDropOver = stripId;
      editorContext.EditorWindow.Redraw();
    }

    /// <summary>
    /// Two write-locked sections wrap the confirmation dialog. The first resolves the strip and
    /// animation with the same checks as DragOver, and the dialog is awaited outside the lock. The
    /// second re-acquires the lock and applies the change. Being async void, the caller does not
    /// wait for the dialog.
    /// </summary>
    public override async void Drop(float x, float y, string dropData)
    {
      LSS.Data.Scenes.StripScene.StripAnimation ani = null;
      int stripIndex = -1;
      LedStrip strip = null;
      StripPosition addrOfAni = StripPosition.Empty;
      bool hasAniOnStrip = false;

      using (LockManager.Instance.WriteLock())
      {
        stripIndexOnDropOver = -1;

        stripIndex = GetObjectByMouse(x, y).Row;

        if (stripIndex == -1)
          return;

        strip = ApplicationController.GetInstance().Context.Workspace.GetStrip(stripIndex);

        ani = GetLibAnim(dropData)?.Animation;

        if (ani == null)
          ani = GetStripAnim(dropData);

        if (ani == null)
          return;

        if (strip.IsAnalog && ani.IsDigital)
          return;

        SceneAddress sceneToEdit = ApplicationController.GetInstance().Context.SceneForEditAddr;

        addrOfAni = new StripPosition(sceneToEdit, stripIndex);

        var curAni = ApplicationController.GetInstance().Context.Workspace.GetLayerAnimation(addrOfAni);

        // The user is asked only when the strip already has an animation in this scene and
        // ReplacingAnimationMode is Ask; in any other mode the drop replaces it without asking.
        hasAniOnStrip = curAni != null
            && ApplicationController.GetInstance().Context.ReplacingAnimationMode == ReplaceMode.Ask;
      }

      if (hasAniOnStrip)
      {
        var messageBoxStandardWindow = MessageBoxManager
            .GetMessageBoxStandard(new MsBox.Avalonia.Dto.MessageBoxStandardParams
            {
              ContentTitle = "",
              ContentMessage = "Do you want to replace animation(s)?",
              ButtonDefinitions = MsBox.Avalonia.Enums.ButtonEnum.YesNo,
              Icon = MsBox.Avalonia.Enums.Icon.None,
              WindowStartupLocation = WindowStartupLocation.CenterOwner,
              WindowIcon = new WindowIcon(AssetLoader.Open(new Uri($"avares://LSS4/Assets/logo_icon.ico")))
            });

        ButtonResult buttRes =
            await messageBoxStandardWindow.ShowWindowDialogAsync((Window)editorContext.EditorWindow.ParentWindow);

        // Any answer other than Yes, including closing the dialog, abandons the drop without a
        // change.
        if (buttRes != MsBox.Avalonia.Enums.ButtonResult.Yes)
          return;
      }

      using (LockManager.Instance.WriteLock())
      {
        // An analog strip gets a clone of the dropped animation, is selected, and has frame
        // (stripIndex, 0) set as the command target.
        if (strip.IsAnalog)
        {
          context.ExecuteCommand(
              new CompositeCommand(
                  new ChangeIndexCommand(-1),
                  new CommandTarget(FrameAddress.Empty),
                  new ClearSelectionCommand(),
                  new SelectSelectionGroupAction(-1),
                  new AddStripOperation(stripIndex),
                  new AnimationChange(addrOfAni, ani.Clone(), ""),
                  new CommandTarget(new FrameAddress(stripIndex, 0)),
                  true,
                  "Drop analog animation"),
              true);
        }
        else
        {
          // A clone is stored so the library or source-strip animation is not shared with this
          // strip; an analog animation is converted to digital because the target strip is
          // digital.
          LSS.Data.Scenes.StripScene.StripAnimation anim = ani.Clone();

          if (anim.IsAnalog)
            anim = ((LSS.Data.Scenes.StripScene.AnalogAnim)anim).ConvertToDigital();

          context.ExecuteCommand(
              new CompositeCommand(
                  new ChangeIndexCommand(-1),
                  new CommandTarget(FrameAddress.Empty),
                  new ClearSelectionCommand(),
                  new SelectSelectionGroupAction(-1),
                  new AddStripOperation(stripIndex),
                  new AnimationChange(addrOfAni, anim, ""),
                  true,
                  "Drop digital animation"),
              true);
        }
      }
    }

    /// <summary>
    /// Removes the drop highlight once the drag leaves the editor.
    /// </summary>
    public override void DragLeave()
    {
      stripIndexOnDropOver = -1;
      editorContext.EditorWindow.Redraw();
    }

    /// <summary>
    /// Parses "libAnim:row;column", for example "libAnim:3;5" gives row 3 and column 5, and looks
    /// that cell up in the application library. It returns null on a different prefix, a wrong
    /// number of parts or a non-integer field.
    /// </summary>
    private LibraryAnimation GetLibAnim(string dropData)
    {
      string[] ss = dropData.Split(":");

      if (ss.Length != 2)
        return null;

      if (ss[0] != "libAnim")
        return null;

      string[] ss2 = ss[1].Split(";");

      if (ss2.Length != 2)
        return null;

      AnimationLibrary2 library = ApplicationController.GetInstance().Context.Library;

      AddressKind libAnimAddr = new AddressKind();
      if (!int.TryParse(ss2[0], out libAnimAddr.row))
        return null;
      if (!int.TryParse(ss2[1], out libAnimAddr.column))
        return null;

      LibraryAnimation anim = library.GetAnimationAt(libAnimAddr);

      return anim;
    }

    /// <summary>
    /// Parses "stripAnim:index", takes the workspace strip at that index and returns the animation
    /// that the scene being edited holds for that strip's Id. It returns null on a different prefix
    /// or a non-integer index.
    /// </summary>
    private LSS.Data.Scenes.StripScene.StripAnimation GetStripAnim(string dropData)
    {
      string[] ss = dropData.Split(":");

      if (ss.Length != 2)
        return null;

      if (ss[0] != "stripAnim")
        return null;

      int stripIndex = -1;

      if (!int.TryParse(ss[1], out stripIndex))
        return null;

      LedStripScene stripSceneToEdit = ApplicationController.GetInstance().Context.StripSceneForEdit;

      LedStrip refStrip = ApplicationController.GetInstance().Context.Workspace.WEStrips.LEDStrips[stripIndex];

      LSS.Data.Scenes.StripScene.StripAnimation res = stripSceneToEdit.FindAnimationByStripId(refStrip.Id);

      return res;
    }

    /// <summary>
    /// The click is snapped to the nearest grid point; the snap distance is MouseSensitive times
    /// s_pointSizeCoef, converted by editorUC.InvProjW. The connected-strips path overlay is
    /// cleared with -1 before the selection is handled.
    /// </summary>
    public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
      float invertedProjSize =
          (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

      var pos = ApplicationController.GetInstance().Context;

      pos.WEGrids.GetNearestPoint(
          ref x, ref y, invertedProjSize);

      var stripHint = GetObjectByMouse(x, y);

      pos.RenderingMachine.Context.GetOverlay().SetConnStripsPath(-1L);

      // Ctrl-click toggles one strip. It copies the current selection, adds or removes the strip,
      // and looks up the selection group that matches the new set. A single command then updates
      // the selection and group, and for an analog strip targets its frame 0.
      if (isCtrlPressed)
      {
        if (stripHint.Row != -1)
        {
          var curStrip = pos.WEStrips.LEDStrips[stripHint.Row];

          bool selected = pos.SelStripIndexes.Contains(stripHint.Row);

          var newSelection = new List<int>();

          foreach (int curStripInd in pos.SelStripIndexes)
            newSelection.Add(curStripInd);

          if (selected)
          {
            newSelection.Remove(stripHint.Row);
          }
          else
          {
            newSelection.Add(stripHint.Row);
          }

          int selectionGroupIndex =
              pos.WESelectionGroups.FindSelectionGroupIndex(newSelection);

          context.ExecuteCommand(

              new CompositeCommand(
                  new ChangeIndexCommand(-1),
                  new CommandTarget(FrameAddress.Empty),
                  !selected ? (IEditCommand)new AddStripOperation(stripHint.Row) :
                  new DeselectStripAction(stripHint.Row),
                  !curStrip.IsAnalog ?
                      (IEditCommand)new NoOpCommand()
                      :
                      new CommandTarget(new FrameAddress(

                          stripHint.Row, 0)),
                  new SelectSelectionGroupAction(selectionGroupIndex),
                  true,
                  "Select strip"),
              true);
        }
      }
      else
      {
        // A click on empty space clears any selection and starts a zero-sized rectangle at the
        // snapped point, which ProcessMouse then grows.
        if (stripHint.Row == -1)
        {
          if (pos.SelectedStrips.Count > 0)
          {
            context.ExecuteCommand(
                new CompositeCommand
                    (
                    new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.Empty),
                    new ClearSelectionCommand(),
                    new SelectSelectionGroupAction(-1),
                    true,
                    "Unselect strip"
                    ),
                true);
          }

          selectedRect = new Avalonia.Rect(x, y, 0, 0);

          selectingOverRect = true;
        }
        else
        {
          bool selected = pos.SelStripIndexes.Contains(stripHint.Row);

          // Clicking a strip that is already selected leaves the selection as it is.
          if (selected)
            return;

          var curStrip = pos.WEStrips.LEDStrips[stripHint.Row];

          // A plain click replaces the whole selection with this strip, and the group lookup uses
          // the one-element set.
          int selectionGroupIndex =
              pos.WESelectionGroups.FindSelectionGroupIndex(new List<int> { stripHint.Row });

          context.ExecuteCommand(
              new CompositeCommand
                  (
                  new ChangeIndexCommand(-1),
                  new CommandTarget(FrameAddress.Empty),
                  new ClearSelectionCommand(),
                  new AddStripOperation(stripHint.Row),
                  curStrip.IsAnalog ?
                      new CommandTarget(new FrameAddress(stripHint.Row, 0))
                      : null,
                  new SelectSelectionGroupAction(selectionGroupIndex),
                  true,
                  "Select strip"
                  ),
              true);
        }

      }
    }

    public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
      ProcessMouse(x, y, isCtrlPressed, isShiftPressed, false);
    }

    /// <summary>
    /// The last ProcessMouse call passes remember = true to SelectObjectsByRect; afterwards the
    /// rectangle is reset and the window redrawn so its outline disappears.
    /// </summary>
    public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
      ProcessMouse(x, y, isCtrlPressed, isShiftPressed, true);

      selectedRect = new Avalonia.Rect(0, 0, 0, 0);
      selectingOverRect = false;
      context.GetWindow().Redraw();
    }

    /// <summary>
    /// The rectangle keeps its start corner and extends to the pointer, so width and height turn
    /// negative when dragging up or left: a start of (10, 10) and pointer (4, 20) give width -6 and
    /// height 10. Nothing happens unless a rectangle selection was started in MouseDown.
    /// </summary>
    private void ProcessMouse(float x, float y, bool isCtrlPressed, bool isShiftPressed, bool remember)
    {
      editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

      if (selectingOverRect)
      {
        selectedRect = new Avalonia.Rect(selectedRect.X, selectedRect.Y,
            x - selectedRect.X, y - selectedRect.Y);

        SelectObjectsByRect(selectedRect, isCtrlPressed, remember);

        context.GetWindow().Redraw();
      }
    }

    /// <summary>
    /// The payload "stripAnim:&lt;row&gt;" is the format that GetStripAnim parses when the drag
    /// ends on another strip. No drag starts when nothing is under the snapped pointer.
    /// </summary>
    public override DataObject StartDragging(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
      float invertedProjSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

      var pos = ApplicationController.GetInstance().Context;

      pos.WEGrids.GetNearestPoint(
          ref x, ref y, invertedProjSize);

      var hint = GetObjectByMouse(x, y);

      if (hint == GridCell.Invalid())
        return null;

      DataObject dataObject = new DataObject();

      dataObject.Set(DataFormats.Text, $"stripAnim:{hint.Row}");

      return dataObject;
    }

    public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
      Key key = keyEvent.Key;

      if (key == Key.Delete)
        return;

      if (isCtrlPressed)
      {
        if (key == Key.C)
          return;
      }
    }

    /// <summary>
    /// The stroke is two device pixels wide, from Width1px. Directions and start/end circles are
    /// drawn for the highlighted strip, then the selection outline, then the base foreground.
    /// </summary>
    public override void DrawForeground(SKCanvas canvas, LedStrip highlightedStrip)
    {
      using (var paint = new SKPaint())
      {
        paint.Style = SKPaintStyle.Stroke;
        paint.IsAntialias = true;

        paint.StrokeWidth = editorContext.Width1px * 2.0f;
        paint.FilterQuality = SKFilterQuality.High;
        paint.IsDither = true;

        DrawDirections(canvas, paint, highlightedStrip);

        DrawStartAndEndCircles(canvas, paint, highlightedStrip);
      }

      // The outline is skipped while the rectangle has zero width or height, for example right
      // after MouseDown.
      if (selectingOverRect && selectedRect.Width != 0 && selectedRect.Height != 0)
      {
        using (var paint = new SKPaint())
        {
          paint.Style = SKPaintStyle.Stroke;
          paint.IsAntialias = true;
          paint.Color = new SKColor(255, 255, 255);

          // The four corners are in editor coordinates and are projected to canvas space through
          // ProjX/ProjY for each edge.
          double x0 = selectedRect.Left;
          double y0 = selectedRect.Top;

          double x1 = selectedRect.Right;
          double y1 = selectedRect.Top;

          double x2 = selectedRect.Right;
          double y2 = selectedRect.Bottom;

          double x3 = selectedRect.Left;
          double y3 = selectedRect.Bottom;

          canvas.DrawLine(
              (float)editorUC.ProjX(x0),
              (float)editorUC.ProjY(y0),
              (float)editorUC.ProjX(x1),
              (float)editorUC.ProjY(y1),
              paint);

          canvas.DrawLine(
              (float)editorUC.ProjX(x1),
              (float)editorUC.ProjY(y1),
              (float)editorUC.ProjX(x2),
              (float)editorUC.ProjY(y2),
              paint);

          canvas.DrawLine(
              (float)editorUC.ProjX(x2),
              (float)editorUC.ProjY(y2),
              (float)editorUC.ProjX(x3),
              (float)editorUC.ProjY(y3),
              paint);

          canvas.DrawLine(
              (float)editorUC.ProjX(x3),
              (float)editorUC.ProjY(y3),
              (float)editorUC.ProjX(x0),
              (float)editorUC.ProjY(y0),
              paint);
        }
      }

      base.DrawForeground(canvas, highlightedStrip);
    }

    /// <summary>
    /// Rectangle-selection area in editor coordinates; X and Y hold the corner where MouseDown
    /// started it.
    /// </summary>
    private Avalonia.Rect selectedRect = new Avalonia.Rect(0, 0, 0, 0);

    /// <summary>
    /// True only between a MouseDown on empty space and the following MouseUp or reset.
    /// </summary>
    private bool selectingOverRect = false;

    /// <summary>
    /// Workspace index of the strip highlighted as a drop target, or -1 when there is none.
    /// </summary>
    private int stripIndexOnDropOver = -1;
  }
}
