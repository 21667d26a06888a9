using Avalonia.Collections;
using LSS.GUI.MainWindow;
using FenbeRa.Mathematics;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace LSS.GUI.Timelines.Editor
{
    /// <summary>
    /// Класс TimelineEditor является контроллером для TimelineUC.
    /// Он принимает события мыши и доносит их до инструментов.
    /// </summary>
    public class TimelineEditor
    {
        public TimelineEditor(TimelineUC timelineUC)
        {
            this.timelineUC = timelineUC;

            this.mouseTreshold = 10;
            this.isPressed = false;
            this.isMouseDragging = false;
            this.previewMouseMoving = false;
            this.capturedEventIndex = -1;
            this.unselectCapturedEvent = false;
            this.mouseX = 0;
            this.mouseY = 0;

            // Order matters: MouseDown probes this list from the last entry down to index 1, so
            // TimelineDropTool gets first chance and TimelineDefaultTool, at index 0, is never
            // probed. New tools must be placed by the priority they need.
            tools.Add(new TimelineDefaultTool());
            tools.Add(new TimelineSelectionTool());
            tools.Add(new TimelineMovingTool());
            tools.Add(new TimelineMovingOneEventTool());
            tools.Add(new TimelineResizingTool());
            tools.Add(new TimelineDurationTool());
            tools.Add(new TimelineDropTool());

            foreach (var tool in tools)
            {
                tool.Editor = this;

                if (tool is TimelineDefaultTool)
                {
                    defaultTool = tool;
                }
            }

            this.selectedTool = this.defaultTool;
        }



        public Timeline Timeline
        {
            get { return timelineUC.Timeline; }
        }

        public WindowContext WindowContext
        {
            get { return timelineUC.WindowContext; }
        }

        public MainWindowModel MainWindowModel
        {
            get { return (timelineUC.ParentWindow as LSS.GUI.MainWindow.MainWindow)?.MainWindowModel; }
        }

        public TimelineUC Window
        {
            get { return timelineUC; }
        }


        public TimelineTool SelectedTool
        {
            get { return selectedTool; }
        }

        public int MouseTreshold
        {
            get { return mouseTreshold; }
        }

        public bool IsMouseDragging
        {
            get { return isMouseDragging; }
        }

        public bool IsSelectedDefaultTool
        {
            get { return selectedTool == defaultTool; }
        }



        /// <summary>
        /// Maps a screen Y to a timeline Y. When PrioritizeTopLayers is set, the axis is flipped so
        /// that track 0 is drawn at the bottom. Here empty is the gap left above the tracks. If the
        /// content is no taller than the tracks plus two rows, empty is one trackHeight. Otherwise
        /// it is the leftover height below the top panel. For example, with 3 tracks of 20, a
        /// content height of 200 and a top panel of 30, empty is 200 - 30 - 60 = 110.
        /// </summary>
        public double InvConvertY(double y)
        {
            if (timelineUC == null)
                return y;

            Timeline timeline = timelineUC.Timeline;
            if (ApplicationController.GetInstance().Context.PrioritizeTopLayers)
            {
                int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
                // The flipped formula is its own inverse, so ConvertY uses the same expression in
                // its flipped branch.
                double empty = (timelineUC.ContentRect.Height <= (timeline.GetTracks().Count + 2) * trackHeight) ?
                               trackHeight : (timelineUC.ContentRect.Height - timelineUC.TopPanelHeight - timeline.GetTracks().Count * trackHeight);
                return timeline.GetTracks().Count * trackHeight - y - timeline.GetState().ViewTop + empty;
            }
            else
                return y + timeline.GetState().ViewTop;
        }

        public float InvConvertY(float y)
        {
            return (float)InvConvertY((double)y);
        }

        public int InvConvertY(int y)
        {
            return (int)InvConvertY((double)y);
        }

        /// <summary>
        /// Returns a track index. Integer division by trackHeight truncates toward zero, so a small
        /// negative numerator still gives 0 instead of -1. When timelineUC is null, the raw y is
        /// returned unchanged.
        /// </summary>
        public int InvToLineIndex(int y)
        {
            // trackHeight is the divisor here, so a TrackHeight setting of 0 would throw
            // DivideByZeroException.
            int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;

            if (timelineUC == null)
                return y;

            Timeline timeline = timelineUC.Timeline;

            if (ApplicationController.GetInstance().Context.PrioritizeTopLayers)
            {
                double empty = (timelineUC.ContentRect.Height <= (timeline.GetTracks().Count + 2) * trackHeight) ? 
                    trackHeight : (timelineUC.ContentRect.Height - timelineUC.TopPanelHeight - timeline.GetTracks().Count * trackHeight);
                // MouseOffsetLine shifts the hit line. Here it is added, while the unflipped
                // branch subtracts it, mirroring the flipped axis. LineIndexToY applies the same
                // offset in reverse.
                return (timeline.GetTracks().Count * trackHeight - y - timeline.GetState().ViewTop + Window.MouseOffsetLine + (int)empty) / trackHeight;
            }
            else
                return (y + timeline.GetState().ViewTop - Window.MouseOffsetLine) / trackHeight;
        }

        /// <summary>
        /// Inverse of InvToLineIndex: returns the screen Y of a track's edge. With the flip off, a
        /// TrackHeight of 20 and ViewTop of 0, line 3 maps to 60 + MouseOffsetLine. When timelineUC
        /// is null it returns 0.
        /// </summary>
        public int LineIndexToY(int lineY)
        {
            int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;

            if (timelineUC == null)
                return 0;

            Timeline timeline = timelineUC.Timeline;

            if (ApplicationController.GetInstance().Context.PrioritizeTopLayers)
            {
                double empty = (timelineUC.ContentRect.Height <= (timeline.GetTracks().Count + 2) * trackHeight) ?
                    trackHeight : (timelineUC.ContentRect.Height - timelineUC.TopPanelHeight - timeline.GetTracks().Count * trackHeight);
                return timeline.GetTracks().Count * trackHeight - lineY * trackHeight - timeline.GetState().ViewTop + Window.MouseOffsetLine + (int)empty;
            }
            else
                return lineY * trackHeight - timeline.GetState().ViewTop + Window.MouseOffsetLine;
        }


        public double ConvertY(double y)
        {
            if (timelineUC == null)
                return y;

            Timeline timeline = timelineUC.Timeline;
            if (ApplicationController.GetInstance().Context.PrioritizeTopLayers)
            {
                int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
                double empty = (timelineUC.ContentRect.Height <= (timeline.GetTracks().Count + 2) * trackHeight) ?
                               trackHeight : (timelineUC.ContentRect.Height - timelineUC.TopPanelHeight - timeline.GetTracks().Count * trackHeight);
                return timeline.GetTracks().Count * trackHeight - y - timeline.GetState().ViewTop + empty;
            }
            else
                return y - timeline.GetState().ViewTop;
        }
        public float ConvertY(float y)
        {
            return (float)ConvertY((double)y);
        }

        public int ConvertY(int y)
        {
            return (int)ConvertY((double)y);
        }

        /// <summary>
        /// A vertical drag delta changes sign when the axis is flipped, so moving the mouse up
        /// still moves events to higher tracks.
        /// </summary>
        public double InvConvertMovingY(double y)
        {
            return ApplicationController.GetInstance().Context.PrioritizeTopLayers ? -y : y;
        }
        public float InvConvertMovingY(float y)
        {
            return ApplicationController.GetInstance().Context.PrioritizeTopLayers ? -y : y;
        }
        public int InvConvertMovingY(int y)
        {
            return ApplicationController.GetInstance().Context.PrioritizeTopLayers ? -y : y;
        }



        /// <summary>
        /// setTimeAndLine() создаёт и запускает команду, устанавливающую 
        /// всем указанным Events заданные позицию по времени и номер слоя.
        /// </summary>
        /// <param name="events">События, для которых будет установлено время 
        /// и слой. Реальные значения времени и слоя устанавливаются для события 
        /// capturedEvent, для остальных задаётся смещение от него по времени и 
        /// слою. Если события находятся в разных таймлайнах, то такая команда 
        /// не сработает </param>
        /// <param name="capturedEvent">Событие, для которого будет установлено 
        /// время и слой. Оно должно находиться в списке events.</param>
        /// <param name="newTime">Новое значение времени для события capturedEvent</param>
        /// <param name="newLine">Новое значение слоя для события capturedEvent</param>
        /// <param name="remember">Если true, то команда сохраняется в списке Undo, 
        /// иначе она просто выполняется.</param>
        public void SetTimeAndLine(List<TimelineEvent> events, TimelineEvent capturedEvent, long newTime, int newLine, bool remember)
        {
            // An empty list is a no-op, because the owning timeline is taken from events[0].
            if (events.Count == 0)
                return;

            // Every event is looked up through a selection of the first event's timeline. Passing
            // events from several timelines is not supported.
            Timeline timeline = events[0].Line.GetOwner();
            Timeline.TryGetSelection(out ShowSelection selection, timeline);

            // Commands hold clip indices instead of event references, so Undo and Redo can find
            // the clips again after the objects are replaced.
            List<int> eventIndexes = new List<int>();
            foreach (TimelineEvent ev in events)
            {
                Timeline.TryGetClipIndex(out int eventIndex, ev);
                eventIndexes.Add(eventIndex);
            }

            Timeline.TryGetClipIndex(out int capturedIndex, capturedEvent);

            MoveEventCommand cmd = new MoveEventCommand(selection,
                capturedIndex, eventIndexes, newTime, newLine, timelineUC.CanAutoChangingDuration);

            this.WindowContext.ExecuteCommand(cmd, remember);
        }

        /// <summary>
        /// Метод создаёт команду (типа SelectBank) для установки текущего банка,
        /// причём в качестве банка берётся тот, в котором находится первый из списка
        /// переданных ивентов
        /// </summary>
        /// <param name="events">Список событий, первое событие из которого (еxсли список 
        /// не пустой) будет использовано для определения целевого банка</param>
        public LSS.Commands.Controls.SelectBank GenSelBankCmdIfNeeded(IList<int> teas)
        {
            // Only the first index is used to choose the bank.
            if (teas.Count == 0)
                return null;

            Timeline ti = timelineUC.Timeline;
            Timeline.TryGetSelection(out ShowSelection selection, ti);

            TimelineEvent newSelectedEvent = Timeline.GetClipFromSelection(selection, teas[0]);

            return GenSelBankCmdIfNeeded(newSelectedEvent.Effect);
        }

        /// <summary>
        /// Метод создаёт команду (типа SelectBank) для установки текущего банка,
        /// причём в качестве банка берётся тот, в котором находится первый из списка
        /// переданных эффектов
        /// </summary>
        /// <param name="events">Список эффектов, первый эффект из которого (еxсли список 
        /// не пустой) будет использован для определения целевого банка</param>
        public LSS.Commands.Controls.SelectBank GenSelBankCmdIfNeeded(IList<Effect> effects)
        {
            if (effects.Count == 0)
                return null;

            return GenSelBankCmdIfNeeded(effects[0]);
        }

        /// <summary>
        /// Метод создаёт команду (типа SelectBank) для установки текущего банка,
        /// причём в качестве банка берётся тот, в котором находится указанный эффект.
        /// </summary>
        public LSS.Commands.Controls.SelectBank GenSelBankCmdIfNeeded(Effect effect)
        {
            // Only scene effects belong to a bank. null means no bank switch is needed, either
            // because the effect is not a scene or because its bank is already selected. Callers
            // pass this null straight into CompositeCommand.
            if (effect is SceneEffect == false)
                return null;

            SceneEffect scene = effect as SceneEffect;

            if (scene.Scene.Bank == ApplicationController.GetInstance().Context.SelectedBank)
                return null;

            BankCollection banks = ApplicationController.GetInstance().Context.WEBanks;
            // IndexOf returns -1 if the bank is not in WEBanks, and that value goes into
            // SelectBank unchanged.
            int selBankIndex = banks.Banks.IndexOf(scene.Scene.Bank);

            LSS.Commands.Controls.SelectBank res = new LSS.Commands.Controls.SelectBank(selBankIndex);
            return res;
        }

        /// <summary>
        /// Метод создаёт команду (типа SelectBank) для установки текущего банка,
        /// причём в качестве банка берётся тот, в котором находится первый из списка
        /// переданных ивентов
        /// </summary>
        /// <param name="events">Список событий, первое событие из которого (еxсли список 
        /// не пустой) будет использовано для определения целевого банка</param>
        public LSS.Commands.Controls.SelectBank GenSelBankCmdIfNeeded(IAvaloniaReadOnlyList<TimelineEvent> events)
        {
            if (events.Count == 0)
                return null;

            return GenSelBankCmdIfNeeded(events[0]);
        }

        /// <summary>
        /// Метод создаёт команду (типа SelectBank) для установки текущего банка,
        /// причём в качестве банка берётся тот, в котором находится указанный ивент.
        /// </summary>
        public LSS.Commands.Controls.SelectBank GenSelBankCmdIfNeeded(TimelineEvent ev)
        {
            if (ev.Effect is SceneEffect == false)
                return null;

            SceneEffect scene = ev.Effect as SceneEffect;

            if (scene.Scene.Bank == ApplicationController.GetInstance().Context.SelectedBank)
                return null;

            BankCollection banks = ApplicationController.GetInstance().Context.WEBanks;
            int selBankIndex = banks.Banks.IndexOf(scene.Scene.Bank);

            LSS.Commands.Controls.SelectBank res = new LSS.Commands.Controls.SelectBank(selBankIndex);
            return res;
        }

        /// <summary>
        /// setTimeAndDuration() создаёт и запускает команду, устанавливающую 
        /// первому из заданные Events заданные позицию по времени и длительность.
        /// </summary>
        /// <param name="events">События, для которых будет установлено время 
        /// и длина. Реальные значения устанавливаются для первого события 
        /// из списка, для остальных задаётся смещение от него положения и 
        /// длины.</param>
        /// <param name="origTime">Первоначальное значение времени события
        /// events[0]</param>
        /// <param name="origDuration">Первоначальное значение длины события
        /// events[0]</param>
        /// <param name="newTime">Новое значение времени для события events[0]</param>
        /// <param name="newDuration">Новое значение длины для события events[0]</param>
        /// <param name="remember">Если true, то команда сохраняется в списке Undo, 
        /// иначе она просто выполняется.</param>
        public void SetTimeAndDuration(List<TimelineEvent> events, long origTime, long origDuration, long newTime, long newDuration,
            bool isTimeMoving, bool remember)
        {
            // There is no empty check here, unlike SetTimeAndLine. events must hold at least one
            // element.
            Timeline timeline = events[0].Line.GetOwner();
            Timeline.TryGetSelection(out ShowSelection selection, timeline);

            List<int> eventIndexes = new List<int>();
            foreach (TimelineEvent ev in events)
            {
                Timeline.TryGetClipIndex(out int eventIndex, ev);
                eventIndexes.Add(eventIndex);
            }

            SetEventTimeAndDurationAction cmd = new SetEventTimeAndDurationAction(selection, eventIndexes,
                origTime, origDuration, newTime, newDuration, isTimeMoving, timelineUC.CanAutoChangingDuration);

            this.WindowContext.ExecuteCommand(cmd, remember);
        }

        /// <summary>
        /// Задаёт для события позицию по времени, номер слоя и время в точках
        /// </summary>
        /// <param name="capturedEvent">Событие, для которого устанавливаются 
        /// время, номер слоя и количество точек</param>
        /// <param name="origLine">Первоначальный слой события capturedEvent</param>
        /// <param name="origTime">Первоначальное время события capturedEvent</param>
        /// <param name="origDuration">Первоначальное количество точек у события 
        /// capturedEvent</param>
        /// <param name="newLine">Новый слой события capturedEvent</param>
        /// <param name="newTime">Новое время события capturedEvent</param>
        /// <param name="newDuration">Новое количество точек у события capturedEvent
        /// </param>
        /// <param name="remember">Если true, то команда сохраняется в списке Undo, 
        /// иначе она просто выполняется.</param>
        public void SetTimeAndLineAndDuration(TimelineEvent capturedEvent,
            int origLine, long origTime, long origDuration,
            int newLine, long newTime, long newDuration, bool remember)
        {
            Timeline timeline = capturedEvent.Line.GetOwner();
            Timeline.TryGetSelection(out ShowSelection selection, timeline);

            Timeline.TryGetClipIndex(out int capturedIndex, capturedEvent);

            MoveResizeEventCommand cmdSetTimeLineAndDuration = new MoveResizeEventCommand(
                selection, capturedIndex, newTime, newDuration, newLine, timelineUC.CanAutoChangingDuration);

            CompositeCommand mcmd = new CompositeCommand(cmdSetTimeLineAndDuration, false, "Move effect");

            this.WindowContext.ExecuteCommand(mcmd, remember);
        }


        public void SetDuration(Timeline timeline, long newDuration, bool remember)
        {
            Timeline.TryGetSelection(out ShowSelection selection, timeline);
            this.WindowContext.ExecuteCommand(new AdjustDurationCommand(selection, newDuration), remember);
        }

        public void ReplaceTimelineEffect(Effect destEffect, Effect newEffect)
        {
            Timeline.TryGetSelection(out ShowSelection selection, Timeline);
            Timeline.TryGetClipIndex(out int destIndex, destEffect.ParentEvent);

            CompositeCommand mcmd = new CompositeCommand(new ReplaceEffectAction(selection, destIndex, newEffect),
                true, "Replace " + newEffect.Name);

            //если старый и новый эффекты имеют в точности одинаковый тип
            if (destEffect.GetType() == newEffect.GetType())
            {
                //копируем ленты из старого эффекта в новый
                for (int i = 0; i < destEffect.GraphsCount; i++)
                {
                    var g = destEffect.GetGraph(i);
                    Timeline.TryGetEffectPosition(out ShowLocator locator, g);

                    mcmd.AddCommand(new PasteTimeGraphAction(locator, g));

                    // RestoreGraphCommand is added only for the graph selected in the old effect,
                    // so the same graph stays selected after the replace.
                    if (destEffect.SelectedGraph == g)
                        mcmd.AddCommand(new RestoreGraphCommand(locator));
                }
            }

            List<int> lineList = new List<int>();
            Timeline.TryGetClipIndex(out int eventIndex, destEffect.ParentEvent);
            lineList.Add(eventIndex);

            // The replaced effect is reselected at its old clip index, with the bank and timeline
            // switched first if needed.
            mcmd.AddCommand(new CompositeCommand(
                new SceneSelector(-1, 0, false, true, false),
                //набрасываем фильтр выделения, чтобы эффект оказался выделенным
                GenSelBankCmdIfNeeded(lineList),
                new SelectTimelineCommand(timelineUC.Timeline),
                new SelectEffectsAction(selection, lineList),
                true, ""));

            this.WindowContext.ExecuteCommand(mcmd, true);
        }

        public void AddTimelineEffects(List<Effect> newEffects, List<int> newEffectLines, List<long> newEffectTimes,
            List<long> newEffectDurations, bool insertLasers, string description)
        {
            Timeline timeline = Timeline;
            Timeline.TryGetSelection(out ShowSelection selection, timeline);
            InsertEffectsAction ccmd =
                new InsertEffectsAction(selection, newEffects, newEffectLines,
                newEffectTimes, newEffectDurations, timelineUC.CanAutoChangingDuration);

            //The code below applies the effects immediately after pasting
            List<int> lineList = timeline.GetAppendedIndices(newEffectLines, newEffectTimes);
            // Order inside the composite: clear the selection, switch the bank and timeline,
            // insert, then select the new clips.
            this.WindowContext.ExecuteCommand(new CompositeCommand(
                new SceneSelector(-1, 0, false, true, false),
                new SelectEffectsAction((Effect)null),
                GenSelBankCmdIfNeeded(newEffects),
                new SelectTimelineCommand(timelineUC.Timeline), ccmd,
                new SelectEffectsAction(selection, lineList),
                true, description),
                true);
        }

        public void RemoveTimelineEffects(IList<Effect> effects)
        {
            if (effects.Count == 0)
                return;

            // Tools are reset before removal, so none is left holding references to events that
            // are about to be deleted.
            foreach (var tool in this.tools)
                tool.Reset();

            Timeline.TryGetSelection(out ShowSelection selection, Timeline);
            IncreaseSceneIndexesAction cmd = new IncreaseSceneIndexesAction(selection, effects, timelineUC.CanAutoChangingDuration);
            CompositeCommand mcmd = new CompositeCommand(
                new SelectEffectsAction((Effect)null), cmd, true,
                (effects.Count == 1) ? "Remove effect" : "Remove effects");

            this.WindowContext.ExecuteCommand(mcmd, true);
        }

        public void Copy(IList<Effect> effectsToCopy)
        {
            // Each clone is stored with its track index inside its own timeline. StartCopying,
            // FinishCopying and CommitCopying must be called in this order.
            CopyBuffer buffer = this.WindowContext.TimelineCopyBuffer;
            buffer.StartCopying();
            buffer.SetDescription("Copy effects");

            foreach (Effect effect in effectsToCopy)
            {
                TimelineEvent ev = effect.ParentEvent;
                EventTrack line = ev.Line;
                Timeline timeline = line.GetOwner();
                int lineIndex = timeline.GetTracks().IndexOf(line);
                buffer.AddItem(ev.Clone(), lineIndex);
            }

            buffer.FinishCopying();

            buffer.CommitCopying();
        }

        public void Copy(IList<TimelineEvent> eventsToCopy)
        {
            CopyBuffer buffer = this.WindowContext.TimelineCopyBuffer;
            buffer.StartCopying();
            buffer.SetDescription("Copy effects");

            foreach (TimelineEvent ev in eventsToCopy)
            {
                EventTrack line = ev.Line;
                Timeline timeline = line.GetOwner();
                int lineIndex = timeline.GetTracks().IndexOf(line);
                buffer.AddItem(ev.Clone(), lineIndex);
            }

            buffer.FinishCopying();

            buffer.CommitCopying();
        }

        public void Cut(IList<Effect> effectsToCopy)
        {
            // Switching back to the default tool and resetting all tools first ensures no active
            // tool is still working on the events being cut.
            selectedTool = defaultTool;
            foreach (var tool in this.tools)
                tool.Reset();

            CopyBuffer buffer = this.WindowContext.TimelineCopyBuffer;
            buffer.StartCopying();
            foreach (Effect effect in effectsToCopy)
            {
                TimelineEvent ev = effect.ParentEvent;
                EventTrack line = ev.Line;
                Timeline timeline = line.GetOwner();
                int lineIndex = timeline.GetTracks().IndexOf(line);
                buffer.AddItem(ev.Clone(), lineIndex);
            }
            buffer.FinishCopying();

            buffer.CommitCopying();

            // The effects are copied into the buffer before they are removed, because
            // RemoveTimelineEffects also resets the tools and clears the selection.
            RemoveTimelineEffects(effectsToCopy);
        }

        /// <summary>
        /// Searches for the tool by its type. It returns defaultTool
        /// if no tool has been found.
        /// </summary>
        public TimelineTool GetToolByType(Type type)
        {
            foreach (var t in tools)
                if (t.GetType() == type)
                    return t;

            return defaultTool;
        }

        /// <summary>
        /// Запускает вставку ранее скопированных эффектов
        /// </summary>
        public void StartPasting(string description, bool isCtrlPressed, bool isShiftPressed)
        {
            // Pasting starts at the last known mouse position. That position is 0,0 after
            // ResetMouseMoving.
            TimelineDropTool t = (TimelineDropTool)GetToolByType(typeof(TimelineDropTool));
            t.Activate();

            //Clone is necessary due to the mechanism of command stacks.
            //If TimelineDropTool passes its original copy of the dragged events then
            //it can happen that after the first time they've been returned to the copy buffer,
            //the copies (stored there) become original and don't allow to paste themselves
            //properly more than once

            CopyBuffer buffer = this.WindowContext.TimelineCopyBuffer;
            List<TimelineEvent> drEvents1 = new List<TimelineEvent>();
            List<int> drEvent1Lines = new List<int>();
            for (int drLincon = 0; drLincon < buffer.GetCount(); drLincon++)
            {
                TimelineEvent drDrEvent = buffer.GetEvent(drLincon);
                int drLine = buffer.GetLine(drLincon);
                // Each paste works on fresh clones, so the buffer contents can be pasted again and
                // again.
                TimelineEvent drClone = drDrEvent.Clone();
                drEvents1.Add(drClone);
                drEvent1Lines.Add(drLine);
            }

            t.IsReplacingMode = false;
            t.SetEvents(drEvents1, drEvent1Lines, description);
            // The drop tool becomes active only if it accepts the preview. Otherwise the editor
            // stays in its current state.
            if (t.StartPreviewMouseMoving(mouseX, mouseY, isCtrlPressed, isShiftPressed))
            {
                previewMouseMoving = true;
                selectedTool = t;
            }
        }

        /// <summary>
        /// Останавливает процесс перетаскивания или вставки события
        /// </summary>
        public void StopPasting()
        {
            selectedTool.StopPreviewMouseMoving();
            selectedTool = defaultTool;

            previewMouseMoving = false;

            //в случае с перетаскиванием происходит то, что таймлайн не перерисовывается.
            //это происходит по той причине, что перетаскиваемые события имеют neighboursCount=0
            timelineUC.Redraw();
        }

        /// <summary>
        /// Активирует TimelineDropTool и передаёт ему список Events, подлежащих перетаскиванию.
        /// </summary>
        /// <param name="events">Список событий, подлежащих перетаскиванию</param>
        public void StartDragging(int x, int y, List<TimelineEvent> events, bool isCtrlPressed, bool isShiftPressed,
            string description)
        {
            TimelineDropTool t = (TimelineDropTool)GetToolByType(typeof(TimelineDropTool));
            // GetToolByType falls back to the default tool instead of returning null. The cast
            // just above would therefore fail before this check could ever be reached.
            if (t == null)
                return;

            //the DragDrop of a single scene effect sets IsReplacingMode true,
            //in that case when effects overlap on stretches, it's the same as drag'n'dropping with
            //pressed insert-key.
            t.IsReplacingMode = events.Count == 1 && events[0].Effect.GetType() == typeof(SceneEffect);
            t.SetEvents(events, description);
            if (t.StartPreviewMouseMoving(x, y, isCtrlPressed, isShiftPressed))
            {
                previewMouseMoving = true;
                selectedTool = t;
            }
        }

        /// <summary>
        /// Останавливает процесс перетаскивания или вставки события.
        /// </summary>
        public void StopDragging()
        {
            selectedTool.Reset();
            selectedTool = defaultTool;

            previewMouseMoving = false;

            //в случае с перетаскиванием происходит то, что таймлайн не перерисовывается.
            //это происходит по той причине, что перетаскиваемые события имеют neighboursCount=0
            timelineUC.Redraw();
        }

        public void ResetMouseMoving()
        {
            pressMouseX = 0;
            pressMouseY = 0;
            mouseX = 0;
            mouseY = 0;
            isMouseDragging = false;
            isPressed = false;
            previewMouseMoving = false;
            selectedTool.Reset();
        }


        public void CopyGraph(Effect efectToCopy)
        {
            if (efectToCopy == null)
                return;

            // Only graphs that allow a Y value can be copied, and PasteGraph only pastes into
            // graphs of that kind. efectToCopy.SelectedGraph must not be null.
            if (!efectToCopy.SelectedGraph.IsAllowedY)
                return;

            this.WindowContext.CopiedTimeGraph = efectToCopy.SelectedGraph.Clone();
        }

        public void PasteGraph()
        {
            TimeGraphChannel copiedGraph = this.WindowContext.CopiedTimeGraph;
            if (copiedGraph == null)
                return;

            var selectedEvents = this.MainWindowModel.SelectedEvents;
            if (selectedEvents.Count == 0)
                return;

            bool graphWindowExists = timelineUC.GraphWindow.IsOpened;

            // All pastes form one composite command, so a single Undo restores every selected
            // event's graph.
            CompositeCommand mcmd = new CompositeCommand(true, "Copy time graph");

            foreach (TimelineEvent ev in selectedEvents)
            {
                if (ev.Effect.SelectedGraph.IsAllowedY)
                {
                    Timeline.TryGetEffectPosition(out ShowLocator locator, ev.Effect.SelectedGraph);
                    mcmd.AddCommand(new PasteTimeGraphAction(locator, copiedGraph));

                    // With the graph window open, point 0 is reselected, so the window shows the
                    // pasted curve from its start.
                    if (graphWindowExists)
                        mcmd.AddCommand(new SelectPointCommand(0, 0));
                }
            }

            this.WindowContext.ExecuteCommand(mcmd, true);
        }

        #region Mouse interaction

        /// <summary>
        /// Метод MouseDown() принимает нажатие кнопки мыши, выделяет эффект
        /// под курсором и выбирает инструмент для дальнейшей обработки.
        /// </summary>
        public void MouseDown(int x, int y, bool isRightButtonPressed, bool isCtrlPressed,
             bool isShiftPressed)
        {
            // While a paste or drag preview is running, presses are ignored. The release ends the
            // preview in MouseUp.
            if (previewMouseMoving)
                return;

            this.pressMouseX = x;
            this.pressMouseY = y;
            this.isMouseDragging = false;
            this.isPressed = true;
            this.unselectCapturedEvent = false;

            TimelineEvent clickedEvent = selectedTool.GetEventOnMouse(x, y);
            // The clicked event is stored as an index into the timeline's clip list, not as a
            // reference. MouseUp looks it up again by this index, so the clip list must not be
            // reordered between press and release. The value -1 means nothing was hit.
            capturedEventIndex = (clickedEvent != null) ? clickedEvent.Timeline.GetClips().IndexOf(clickedEvent) : -1;

            //The first stage of event selection (click on an assigned effect). This stage
            //is done when the button if pressed. In a subsequent MouseUp() event, when the 
            //button is released, the second stage (if MouseDrag() not called) is done  
            //(see second part of the method).
            if (!isRightButtonPressed && isCtrlPressed)
            {
                //if mouse is over an assigned effect
                if (clickedEvent != null)
                {
                    //if the effect is already selected then process it in MouseUp()
                    if (MainWindowModel.IsSelected(clickedEvent))
                    {
                        unselectCapturedEvent = true;
                    }
                    //otherwise select it
                    else
                    {
                        List<Effect> selEffects = new List<Effect>();
                        selEffects.Add(clickedEvent.Effect);

                        // The clicked effect is put first so that GenSelBankCmdIfNeeded picks the
                        // bank from it, because only element 0 is used. The check below keeps it
                        // from being listed twice.
                        foreach (TimelineEvent ev in MainWindowModel.SelectedEvents)
                        {
                            if (ev.Effect != clickedEvent.Effect)
                                selEffects.Add(ev.Effect);
                        }

                        if (MainWindowModel.ActiveTimeline != timelineUC.Timeline)
                        {
                            // When another timeline is active, the scene selector and
                            // SelectTimelineCommand run before the effect selection, so the
                            // selection lands in this timeline. Selection commands run with
                            // remember = false and never enter the Undo list.
                            this.WindowContext.ExecuteCommand(new CompositeCommand(
                                new SceneSelector(-1, 0, false, true, false),
                                GenSelBankCmdIfNeeded(selEffects),
                                new SelectTimelineCommand(timelineUC.Timeline),
                                new SelectEffectsAction(selEffects),
                                true, (selEffects.Count == 1) ? "Select effect" : "Select effects"),
                                false);
                        }
                        else
                        {
                            this.WindowContext.ExecuteCommand(new CompositeCommand(GenSelBankCmdIfNeeded(selEffects),
                                new SelectEffectsAction(selEffects), true, "Select effect"), false);
                        }
                    }
                }
            }
            else if (clickedEvent != null)
            {
                if (!MainWindowModel.IsSelected(clickedEvent))
                {
                    if (MainWindowModel.ActiveTimeline != timelineUC.Timeline)
                    {
                        this.WindowContext.ExecuteCommand(new CompositeCommand(
                            new SceneSelector(-1, 0, false, true, false),
                            GenSelBankCmdIfNeeded(clickedEvent.Effect),
                            new SelectTimelineCommand(timelineUC.Timeline),
                            new SelectEffectsAction(clickedEvent.Effect), true, "Select effect"),
                            false);
                    }
                    else
                    {
                        this.WindowContext.ExecuteCommand(new CompositeCommand(
                            GenSelBankCmdIfNeeded(clickedEvent.Effect),
                            new SelectEffectsAction(clickedEvent.Effect), true, "Select effect"), false);
                    }
                }
            }
            else
            {
                if (MainWindowModel.ActiveTimeline != timelineUC.Timeline)
                {
                    this.WindowContext.ExecuteCommand(new CompositeCommand(
                        new SceneSelector(-1, 0, false, true, false),
                        new SelectTimelineCommand(timelineUC.Timeline),
                        new SelectEffectsAction((Effect)null),
                        true, "Unselect effect"), false);
                }
                else
                {
                    this.WindowContext.ExecuteCommand(new CompositeCommand(
                        new SelectEffectsAction((Effect)null), true, "Unselect effect"), false);
                }
            }

            this.selectedTool = this.defaultTool;

            // Tools are probed from the end of the list backwards, so a later-registered tool wins
            // when several can handle the press. The loop stops at index 1, so the default tool at
            // index 0 is never asked and is kept as the fallback set just above.
            for (int i = this.tools.Count - 1; i > 0; i--)
            {
                TimelineTool tool = this.tools[i];
                if (tool.CanUse(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed))
                {
                    this.selectedTool = tool;
                    tool.Activate();
                    return;
                }
            }

        }

        /// <summary>
        /// Метод MouseMove() принимает перемещение мыши и передаёт его
        /// инструментам.
        /// </summary>
        /// <returns>Если true, то значит, что мышь двигалась и в ответ TimelineUC 
        /// перерисовался</returns>
        public bool MouseMove(int x, int y, bool isRightButtonPressed, bool isCtrlPressed,
            bool isShiftPressed)
        {
            mouseX = x;
            mouseY = y;

            if (previewMouseMoving)
            {
                // During paste or drag preview the coordinates are clamped to the control's bounds
                // before reaching the tool. A cursor outside the control is then treated as being
                // on its nearest edge.
                var bounds = ((Avalonia.Visual)timelineUC).Bounds;
                MathUtils.PutToRange(ref x, 0, (int)(bounds.Width));
                MathUtils.PutToRange(ref y, 0, (int)(bounds.Height));
                selectedTool.PreviewMouseMoving(x, y, isCtrlPressed, isShiftPressed);
                return true;
            }

            // With no button pressed, only hover highlighting is updated. The method still reports
            // true, so the caller redraws on every hover move.
            if (!isPressed)
            {
                foreach (var tool in this.tools)
                    tool.HighlightMouseMove(x, y);

                return true;
            }


            if (this.isMouseDragging)
            {
                foreach (var tool in this.tools)
                    tool.HighlightMouseMove(x, y);

                //если до этого мышь уже была перетаскиваема, то просто вызываем MouseMove
                //у selectedTool
                selectedTool.MouseMove(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return true;
            }
            else if (mouseTreshold < Math.Abs(x - pressMouseX) || mouseTreshold < Math.Abs(y - pressMouseY))
            {
                isMouseDragging = true;

                // The tool receives its MouseDown late, at the original press point, only once the
                // threshold is crossed. A plain click therefore never reaches the tool's MouseDown
                // or MouseUp, and only selection is handled.
                selectedTool.MouseDown(pressMouseX, pressMouseY, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                selectedTool.MouseMove(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);

                return true;
            }

            // false means the button is held but the cursor has not yet passed the drag threshold,
            // so nothing changed.
            return false;
        }

        /// <summary>
        /// Метод MouseUp() принимает отпускание кнопки мыши, завершает выделение
        /// и перетаскивание.
        /// </summary>
        public void MouseUp(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed, string dropedEffectType)
        {
            // A release during preview finishes the paste or drop and skips all click and
            // selection handling.
            if (previewMouseMoving)
            {
                StopPreviewMouseMoving(x, y, isCtrlPressed, isShiftPressed, dropedEffectType);
                return;
            }

            // capturedEventIndex is resolved against the clip list of this control's timeline. For
            // this to work, the event must have come from that same timeline when the button was
            // pressed.
            TimelineEvent clickedEvent = (this.capturedEventIndex != -1) ?
                timelineUC.Timeline.GetClips()[capturedEventIndex] : null;

            //The second stage of event selection (click on an assigned effect).
            //This stage is done at MouseUp by checking if there was a MouseDrag.
            if (clickedEvent != null)
            {
                // The unselect deferred from MouseDown happens only if Ctrl is still held, no drag
                // took place, and the event is still selected.
                if (isCtrlPressed && unselectCapturedEvent && !isMouseDragging && MainWindowModel.IsSelected(clickedEvent))
                {
                    List<Effect> selEffects = new List<Effect>();
                    foreach (TimelineEvent ev in MainWindowModel.SelectedEvents)
                    {
                        selEffects.Add(ev.Effect);
                    }
                    selEffects.Remove(clickedEvent.Effect);

                    this.WindowContext.ExecuteCommand(new CompositeCommand(
                        new SceneSelector(-1, 0, false, true, false),
                        GenSelBankCmdIfNeeded(selEffects),
                        new SelectTimelineCommand(timelineUC.Timeline),
                        new SelectEffectsAction(selEffects),
                        true, (selEffects.Count == 1) ? "Select effect" : "Select effects"),
                        false);
                    // selEffects is local, so clearing it has no effect outside this method.
                    selEffects.Clear();
                }
            }

            // The tool receives MouseUp only if it received the delayed MouseDown, that is, only
            // if a drag actually started.
            if (this.isMouseDragging)
            {
                isMouseDragging = false;
                selectedTool.MouseUp(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);
            }
            this.unselectCapturedEvent = false;
            isPressed = false;
            selectedTool = defaultTool;
        }

        /// <summary>
        /// Отменяет начатое перетаскивание инструментом или захват курсора мыши
        /// </summary>
        public void CancelMouseInteraction()
        {
            // Only a tool other than the default is deactivated. The default tool is never
            // activated through Activate here.
            if (this.selectedTool != this.defaultTool)
            {
                selectedTool.Deactivate();
            }
            this.unselectCapturedEvent = false;
            this.isMouseDragging = false;
            this.isPressed = false;
            this.selectedTool = this.defaultTool;

        }

        /// <summary>
        /// Останавливает процесс перетаскивания или вставки события
        /// </summary>
        public void StopPreviewMouseMoving(int x, int y, bool isCtrlPressed, bool isShiftPressed, string dropedEffectType)
        {
            // The flag is cleared before the tool finishes the drop, so MouseMove events raised
            // during the drop go down the normal path.
            previewMouseMoving = false;
            selectedTool.StopPreviewMouseMoving(x, y, isCtrlPressed, isShiftPressed, dropedEffectType);
            selectedTool = defaultTool;
        }

        #endregion


        /// <summary>
        /// Рисует все инструменты внутри контекста SKCanvas.
        /// </summary>
        /// <param name="canvas">Объект SKCanvas, в котором будет происходить рисование.</param>
        public void Draw(SKCanvas canvas, Timeline timeline, MainWindowModel windowModel)
        {
            // Every tool draws each frame. The last argument tells each one whether it is the
            // active tool.
            foreach (var tool in this.tools)
                tool.Draw(canvas, timeline, windowModel, tool == selectedTool);
        }

        /// <summary>
        /// Восстановливает привычное исходное состояние.
        /// </summary>
        public void ResetTools()
        {
            foreach (TimelineTool t in this.tools)
                t.Reset();
        }

        /// <summary>
        /// Снять выделение со всех эффектов.
        /// </summary>
        public void ClearSelection()
        {
            foreach (var t in this.tools)
                t.ClearSelection();
        }


        private bool isMouseDragging;
        private bool isPressed;
        private bool previewMouseMoving;
        private TimelineTool selectedTool;
        private TimelineTool defaultTool;
        private TimelineUC timelineUC;
        private bool unselectCapturedEvent;
        /// <summary>
        /// These -1 starting values are overwritten to 0 in the constructor.
        /// </summary>
        private int pressMouseX = -1;
        private int pressMouseY = -1;
        private int mouseX = -1;
        private int mouseY = -1;
        private List<TimelineTool> tools = new List<TimelineTool>();
        private int mouseTreshold = -1;
        private int capturedEventIndex = -1;
    }
}
