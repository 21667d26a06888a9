/*
 * Keeps the settings of one auto-play demo as reactive properties and drives its playback. A
 * caller passes each due timeline entry to Advance. Once a TimeStamp reaches mNextTime while
 * playing, Advance builds the candidate scenes and shows from the bank and show selections, picks
 * one by the selection and repeat modes, and appends SceneControl or ShowControl entries to the
 * caller's list. It then schedules the next pick. The playback fields remember what was started in
 * the current pass and which show is still active. Save and Load write and read the settings as
 * XML child elements.
 */
global using DemoItem = DemoSequence;
using System.Collections.Generic;
using System;

using ReactiveUI;
using LSS.Data.Controls;
using LSS.Commands.Controls;
using FenbeRa.Xml;
using System.Xml;

// This is a so-called "auto-play" demo. LSS can automatically play specified scenes and shows one after another.
// In other words, it is a simple and rather flexible generator of random "infinite" shows.

[ByteMarker(1)]
[ByteTag(0)]
public sealed class DemoSequence : ReactiveObject
{
    // Name of this demo. It isn't a file name. Name is saved into some file only when this demo as a whole is saved into file.

    string mName = "";

    /// <summary>
    /// Readonly mirror properties have no setters of their own, so each setter raises change events
    /// for both names; assigning the current value raises nothing.
    /// </summary>
    public string Name
    {
        get
        {
            return mName;
        }
        set
        {
            if (mName == value)
            {
                return;
            }

            mName = value;
            this.RaisePropertyChanged(nameof(Name));
            this.RaisePropertyChanged(nameof(NameReadonly));
        }
    }

    public string NameReadonly
    {
        get
        {
            return Name;
        }
    }

    // Flag "is demo active?"

    bool mActive = false;

    /// <summary>
    /// After its own notifications it asks the application context, when one exists, to raise the
    /// demo-level property change as well.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return mActive;
        }
        set
        {
            if (mActive == value)
            {
                return;
            }

            mActive = value;
            this.RaisePropertyChanged(nameof(IsActive));
            this.RaisePropertyChanged(nameof(IsActiveReadonly));
            MainViewModel? context = ApplicationHost.GetInstance().Context;
            if (context == null)
            {
                return;
            }

            context.RaiseDemoPropertiesChanged();
        }
    }

    public bool IsActiveReadonly
    {
        get
        {
            return mActive;
        }
    }

    // Minimum and maximum durations in milliseconds.

    // Note: DurationMax may be equal to mDurationMin, which means "fixed" duration.

    long mDurationMin = 3000;

    /// <summary>
    /// Nothing here compares against DurationMax, but Advance draws durations with Random.Next(min,
    /// max + 1), which expects DurationMin to be no larger than DurationMax.
    /// </summary>
    public long DurationMin
    {
        get
        {
            return mDurationMin;
        }
        set
        {
            if (value == mDurationMin)
            {
                return;
            }

            mDurationMin = value;
            this.RaisePropertyChanged(nameof(DurationMin));
            this.RaisePropertyChanged(nameof(DurationMinSeconds));
        }
    }

    /// <summary>
    /// Derived from milliseconds, for example 3000 gives 3.0; it is notified from the DurationMin
    /// setter.
    /// </summary>
    public double DurationMinSeconds
    {
        get
        {
            return (double)mDurationMin / 1000.0;
        }
    }

    long mDurationMax = 6000;

    public long DurationMax
    {
        get
        {
            return mDurationMax;
        }
        set
        {
            if (value == mDurationMax)
            {
                return;
            }

            mDurationMax = value;
            this.RaisePropertyChanged(nameof(DurationMax));
            this.RaisePropertyChanged(nameof(DurationMaxSeconds));
        }
    }

    public double DurationMaxSeconds
    {
        get
        {
            return (double)mDurationMax / 1000.0;
        }
    }

    // Count of recently started scenes which are not chosen again when scenes are picked at random.

    int mCountOfIgnored = 1;

    /// <summary>
    /// Only the scenes-only random path of Advance reads this value, where it caps the history of
    /// recently started scenes.
    /// </summary>
    public int CountOfIgnored
    {
        get
        {
            return mCountOfIgnored;
        }
        set
        {
            if (value == mCountOfIgnored)
            {
                return;
            }

            mCountOfIgnored = value;
            this.RaisePropertyChanged(nameof(CountOfIgnored));
            this.RaisePropertyChanged(nameof(CountOfIgnoredReadonly));
        }
    }

    public int CountOfIgnoredReadonly
    {
        get
        {
            return mCountOfIgnored;
        }
    }

    // Sets of banks and shows from which the demo chooses scenes and shows.

    DemoBanksViewModel mBanks = null!;

    /// <summary>
    /// This setter raises the change unconditionally and does not point the new selection's Demo
    /// back at this object, unlike CopyFrom.
    /// </summary>
    public DemoBanksViewModel Banks
    {
        get
        {
            return mBanks;
        }
        set
        {
            mBanks = value;
            this.RaisePropertyChanged(nameof(Banks));
        }
    }

    ShowSelectionViewModel mShows = null!;

    public ShowSelectionViewModel Shows
    {
        get
        {
            return mShows;
        }
        set
        {
            mShows = value;
            this.RaisePropertyChanged(nameof(Shows));
        }
    }

    // Selection mode:
    //		- SEQUENTIAL - scenes and then shows are played one after another, in the order they are specified in the list
    //		- RANDOM - scenes and shows are chosen randomly among the ones which were not played yet

    DemoSelectionMode mSelectionMode = DemoSelectionMode.RANDOM;

    /// <summary>
    /// Also notifies IsCountOfIgnoredEnabled, which depends on this mode.
    /// </summary>
    public DemoSelectionMode SelectionMode
    {
        get
        {
            return mSelectionMode;
        }
        set
        {
            if (mSelectionMode == value)
            {
                return;
            }

            mSelectionMode = value;
            this.RaisePropertyChanged(nameof(SelectionMode));
            this.RaisePropertyChanged(nameof(SelectionModeReadonly));
            this.RaisePropertyChanged(nameof(IsCountOfIgnoredEnabled));
        }
    }

    public DemoSelectionMode SelectionModeReadonly
    {
        get
        {
            return mSelectionMode;
        }
    }

    // Repetition mode.

    DemoRepeatKind mRepeatMode = DemoRepeatKind.NONE;

    public DemoRepeatKind RepeatMode
    {
        get
        {
            return mRepeatMode;
        }
        set
        {
            if (mRepeatMode == value)
            {
                return;
            }

            mRepeatMode = value;
            this.RaisePropertyChanged(nameof(RepeatMode));
            this.RaisePropertyChanged(nameof(RepeatModeReadonly));
            this.RaisePropertyChanged(nameof(IsCountOfIgnoredEnabled));
        }
    }

    public DemoRepeatKind RepeatModeReadonly
    {
        get
        {
            return mRepeatMode;
        }
    }

    // Duration mode:
    //		- ORIGINAL - the duration of the started show or scene is used; otherwise a random duration between the minimum and maximum values
    //		- otherwise - a duration between the minimum and maximum values

    DemoDurationMode mDurationMode = DemoDurationMode.RANDOM;

    /// <summary>
    /// Also notifies IsDurationSpinboxesEnabled, because the min and max inputs matter only outside
    /// ORIGINAL mode.
    /// </summary>
    public DemoDurationMode DurationMode
    {
        get
        {
            return mDurationMode;
        }

        set
        {
            if (mDurationMode == value)
            {
                return;
            }

            mDurationMode = value;
            this.RaisePropertyChanged(nameof(DurationMode));
            this.RaisePropertyChanged(nameof(DurationModeReadonly));
            this.RaisePropertyChanged(nameof(IsDurationSpinboxesEnabled));
        }
    }

    public DemoDurationMode DurationModeReadonly
    {
        get
        {
            return mDurationMode;
        }
    }

    // Flag "is playing?"

    bool mPlaying = false;

    /// <summary>
    /// Advance does nothing while this is false, and Advance clears mPlaying directly, so stopping
    /// from there raises no change event.
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            return mPlaying;
        }
        set
        {
            if (mPlaying == value)
            {
                return;
            }

            mPlaying = value;
            this.RaisePropertyChanged(nameof(IsPlaying));
            this.RaisePropertyChanged(nameof(IsPlayingReadonly));
        }
    }

    public bool IsPlayingReadonly
    {
        get
        {
            return mPlaying;
        }
    }

    /// <summary>
    /// For example, RANDOM with NONE gives true, while SEQUENTIAL or ONCE gives false.
    /// </summary>
    public bool IsCountOfIgnoredEnabled
    {
        get
        {
            return mSelectionMode != DemoSelectionMode.SEQUENTIAL && mRepeatMode != DemoRepeatKind.ONCE;
        }
    }

    public bool IsDurationSpinboxesEnabled
    {
        get
        {
            return (int)mDurationMode != (int)DemoDurationMode.ORIGINAL;
        }
    }

    // Playback state

    List<SceneKey> mBankIndexesPrev = new List<SceneKey>();
    /// <summary>
    /// These lists record the scenes and the show indexes started in the current pass, and a pass
    /// ends once every candidate is in them.
    /// </summary>
    List<int> mShowIndexesPrev = new List<int>();
    /// <summary>
    /// This is the show that is still active and must be inactivated before anything else starts,
    /// or -1 when there is none.
    /// </summary>
    int mLastStartedShowIndex = -1;
    /// <summary>
    /// Set only in ALWAYS mode after a pick, so the next due Advance takes the stop branch.
    /// </summary>
    bool mStartedShow = false;
    /// <summary>
    /// The last started scene or show is kept across a cleared history, so a new random pass can
    /// avoid repeating it at once.
    /// </summary>
    SceneKey mLastStartedBank;
    int mLastStartedShowIndex2 = -1;
    /// <summary>
    /// This is a timeline time in the same units as TimeStamp.Time, and Advance ignores stamps
    /// earlier than it.
    /// </summary>
    long mNextTime = 0;
    Random mRandom = new Random();

    // A new demo gets its own bank and show selections, pointed back at it, then the defaults.
    public DemoSequence()
    {
        mBanks = new DemoBanksViewModel(this);
        mShows = new ShowSelectionViewModel(this);
        // Reset calls into mBanks and mShows, so both must be created before it runs.
        Reset();
    }

    public DemoSequence(string name) : this()
    {
        // Written directly after this() has cleared the name, so no change event is raised.
        mName = name;
    }

    /// <summary>
    /// This restores the settings defaults and the playback state by writing fields directly, so no
    /// property-change events are raised; the bank and show selections reset themselves.
    /// </summary>
    public void Reset()
    {
        mName = "";
        mActive = false;
        mDurationMin = 3 * 1000;     // 3 seconds
        mDurationMax = 2 * mDurationMin;     // 6 seconds
        mCountOfIgnored = 1;
        mBanks.ResetToDefaults();
        mShows.ResetSelection();
        mSelectionMode = DemoSelectionMode.RANDOM;
        mRepeatMode = DemoRepeatKind.NONE;
        mDurationMode = DemoDurationMode.RANDOM;
        mPlaying = false;

        mBankIndexesPrev.Clear();
        mShowIndexesPrev.Clear();
        mLastStartedShowIndex = -1;
        mStartedShow = false;
        mLastStartedBank = default(SceneKey);
        mLastStartedShowIndex2 = -1;
        mNextTime = 0;
    }

    /// <summary>
    /// Forgets the pass history and the active show without touching any setting, and it emits no
    /// inactivation command.
    /// </summary>
    public void ClearPlayback()
    {
        mBankIndexesPrev.Clear();
        mShowIndexesPrev.Clear();
        mLastStartedShowIndex = -1;
        mStartedShow = false;
        mLastStartedBank = default(SceneKey);
        mLastStartedShowIndex2 = -1;
        mNextTime = 0;
    }

    /// <summary>
    /// Makes the next due timestamp trigger a pick again and cancels the pending ALWAYS stop, but
    /// it keeps the pass history.
    /// </summary>
    public void ResetTiming()
    {
        mStartedShow = false;
        mNextTime = 0;
    }

    public DemoSequence CloneDemo()
    {
        DemoSequence d = new DemoSequence();
        d.CopyFrom(this);
        return d;
    }

    /// <summary>
    /// Reset runs first, so the copy starts with an empty pass history even though IsPlaying is
    /// copied. The selections are cloned and re-pointed at this demo so their edits stay separate
    /// from the source.
    /// </summary>
    public void CopyFrom(DemoSequence src)
    {
        Reset();
        mName = src.mName;
        mActive = src.mActive;
        mDurationMin = src.mDurationMin;
        mDurationMax = src.mDurationMax;
        mCountOfIgnored = src.mCountOfIgnored;
        mBanks = src.mBanks.Clone();
        mBanks.Demo = this;
        mShows = src.mShows.Clone();
        mShows.Demo = this;
        mSelectionMode = src.mSelectionMode;
        mRepeatMode = src.mRepeatMode;
        mDurationMode = src.mDurationMode;
        mPlaying = src.mPlaying;

    }

    /// <summary>
    /// Only TimeStamp entries can trigger a pick, and only when they are at or after mNextTime
    /// while playing. Commands are appended to actions with the triggering stamp attached.
    /// </summary>
    public void Advance(ref List<CommandEntry2> actions, XmlPersistableObject action)
    {
        if (action is not TimeStamp time)
        {
            return;
        }

        if (time.Time < mNextTime)
        {
            return;
        }

        if (!mPlaying)
        {
            return;
        }

        // First, choose a new scene

        Workspace2 workspace = ApplicationHost.GetInstance().Context!.Workspace!;

        // Candidate scenes come from the activated bank only, from every bank, or from the chosen
        // bank indexes, and any other selection value leaves the list empty.
        List<SceneKey> banks = new List<SceneKey>();

        if (mBanks.Selection == DemoBanksSelection.ACTIVATED_BANK)
        {
            workspace.WEBanks.addScenesSceneness(ref banks, ApplicationHost.GetInstance().Context!.SelBankIndex);
        }
        else if (mBanks.Selection == DemoBanksSelection.ALL_BANKS)
        {
            for (int i = 0; i < workspace.WEBanks.Banks.Count; ++i)
            {
                workspace.WEBanks.addScenesSceneness(ref banks, i);
            }
        }
        else if (mBanks.Selection == DemoBanksSelection.SELECTED_BANKS)
        {
            foreach (int i in mBanks.BankIndexes)
            {
                workspace.WEBanks.addScenesSceneness(ref banks, i);
            }
        }

        // Candidate shows are workspace show indexes, either all of them from 0 to Count - 1 or
        // the chosen ones.
        List<int> shows = new List<int>();

        if (mShows.Selection == DemoShowsSelection.ALL_SHOWS)
        {
            for (int i = 0; i < workspace.WEShows.Count; ++i)
            {
                shows.Add(i);
            }
        }
        else if (mShows.Selection == DemoShowsSelection.SELECTED_SHOWS)
        {
            foreach (int index in mShows.ShowIndexes)
            {
                shows.Add(index);
            }
        }

        // This path covers scenes-only with every mode at its default: pure random picks that
        // avoid the last CountOfIgnored scenes and bypass startScene, so the last-started fields
        // stay untouched.
        if ((shows.Count == 0) && mSelectionMode == DemoSelectionMode.RANDOM && mRepeatMode == DemoRepeatKind.NONE && mDurationMode == DemoDurationMode.RANDOM)
        {
            // This drops the oldest entries down to the cap, for example a cap of 1 turns a
            // history of [A, B] into [B].
            while (mCountOfIgnored < mBankIndexesPrev.Count)
            {
                mBankIndexesPrev.RemoveAt(0);
            }

            // The history must stay shorter than the candidate list, or the retry loop below could
            // find nothing new. For example, with 2 scenes, a cap of 3 and a history of [A, B], A
            // is dropped and only A can be drawn next.
            while (banks.Count != 0 && banks.Count <= mBankIndexesPrev.Count)
            {
                mBankIndexesPrev.RemoveAt(0);
            }

            if (banks.Count != 0)
            {
                SceneKey bankIndex;

                do
                {
                    bankIndex = banks[mRandom.Next(0, banks.Count)];
                } while (mBankIndexesPrev.Contains(bankIndex));

                actions.Add(new CommandEntry2(action, new SceneControl(bankIndex, true, true, true)));
                mBankIndexesPrev.Add(bankIndex);
            }

            // The upper bound is exclusive in Random.Next, hence the + 1. For example, with a
            // minimum of 3000 and a maximum of 6000, the draw gives 3000 through 6000 inclusive.
            long duration = mDurationMax == mDurationMin ? mDurationMin : mRandom.Next((int)mDurationMin, (int)mDurationMax + 1);
            mNextTime = time.Time + duration;
            return;
        }
        else if (mRepeatMode == DemoRepeatKind.ALWAYS && mStartedShow)
        {
            // In this mode the demo is deactivated after the first started item

            IsActive = false;
            // IsActive goes through its setter to raise events, while mPlaying is written
            // directly.
            mPlaying = false;

            if (mLastStartedShowIndex >= 0)
            {
                actions.Add(new CommandEntry2(action, new ShowControl(mLastStartedShowIndex, ShowControl.Type.INACTIVATE, 0, false, true)));
                mLastStartedShowIndex = -1;
            }

            // Adding 1 keeps the next event strictly later than the current stamp.
            mNextTime = time.Time + 1;
            return;
        }

        // These record what the loop started so the duration step can look it up, and
        // nextShowIndex stays -1 unless a show was started.
        SceneKey nextSceneInfo = default(SceneKey);
        int nextShowIndex = -1;


        // Each pass of this loop either starts one item and breaks, or handles an exhausted pass.
        // An exhausted pass either returns or clears the history, and with non-empty candidates
        // the next pass always finds an item.
        while (true)
        {

            if (mSelectionMode == DemoSelectionMode.SEQUENTIAL)
            {

                bool exitFlag = false;

                // In sequential mode scenes come first. They count as exhausted by comparing
                // history length with candidate count, not by membership, so with [A, B, C] and a
                // history of [A, B], C is next.
                if (banks.Count == 0)
                {
                    exitFlag = true;
                }
                else
                {
                    exitFlag = mBankIndexesPrev.Count >= banks.Count;
                }

                if (!exitFlag)
                {
                    SceneKey bankIndex = default(SceneKey);

                    foreach (var sceneInfo in banks)
                    {
                        if (!mBankIndexesPrev.Contains(sceneInfo))
                        {
                            bankIndex = sceneInfo;
                            break;
                        }
                    }

                    startScene(action, actions, bankIndex);
                    nextSceneInfo = bankIndex;
                    break;
                }

                // Show in sequential mode

                bool exitFlag2 = false;

                // Shows are reached only after every candidate scene has been started in this
                // pass.
                if (shows.Count == 0)
                {
                    exitFlag2 = true;
                }
                else
                {
                    exitFlag2 = mShowIndexesPrev.Count >= shows.Count;
                }

                if (!exitFlag2)
                {
                    int i = -1;
                    foreach (int index in shows)
                    {
                        if (!mShowIndexesPrev.Contains(index))
                        {
                            i = index;
                            break;
                        }
                    }

                    startShow(action, actions, i);
                    nextShowIndex = i;
                    break;
                }
            }
            else
            {
                // Random mode draws from scenes and shows not yet started in this pass.
                List<SceneKey> notPrevBanks = new List<SceneKey>();
                foreach (var bi in banks)
                {
                    if (!mBankIndexesPrev.Contains(bi))
                    {
                        notPrevBanks.Add(bi);
                    }
                }

                List<int> notPrevShows = new List<int>();
                foreach (var si in shows)
                {
                    if (!mShowIndexesPrev.Contains(si))
                    {
                        notPrevShows.Add(si);
                    }
                }

                // At the start of a fresh pass, the item that ended the previous pass is removed
                // so it doesn't play twice in a row, but only when another candidate remains.
                if (mBankIndexesPrev.Count == 0 && notPrevBanks.Count > 1 && mLastStartedBank.BankIndexValue != -1)
                {
                    notPrevBanks.Remove(mLastStartedBank);
                }

                if (mShowIndexesPrev.Count == 0 && notPrevShows.Count > 1 && mLastStartedShowIndex2 >= 0)
                {
                    notPrevShows.Remove(mLastStartedShowIndex2);
                }

                // One draw covers both lists. For example, with 2 scenes and 3 shows, n = 3
                // selects notPrevShows[1].
                int count = notPrevBanks.Count + notPrevShows.Count;

                if (count > 0)
                {
                    int n = mRandom.Next(0, count);

                    if (n < notPrevBanks.Count)
                    {
                        SceneKey bankIndex2 = notPrevBanks[n];
                        startScene(action, actions, bankIndex2);
                        nextSceneInfo = bankIndex2;
                    }
                    else
                    {
                        int showIndex = notPrevShows[n - notPrevBanks.Count];
                        startShow(action, actions, showIndex);
                        nextShowIndex = showIndex;

                    }
                    break;
                }
            }

            // All scenes and shows have been played

            if (mRepeatMode == DemoRepeatKind.ONCE)
            {
                // ONCE stops after a single full pass and inactivates any active show, but
                // IsActive is left unchanged.
                mPlaying = false;
                clearStarted(action, actions);
                mNextTime = time.Time + 1;

                return;
            }
            else if (mRepeatMode == DemoRepeatKind.ALWAYS)
            {
                // With no candidates at all, ALWAYS deactivates the demo instead of looping
                // forever.
                if (banks.Count == 0 && shows.Count == 0)
                {
                    IsActive = false;
                    mPlaying = false;
                    clearStarted(action, actions);
                    mNextTime = time.Time + 1;
                    return;
                }
                else
                {
                    // Clearing the history starts a new pass; the active show, if any, is
                    // inactivated by startScene or startShow on the next loop pass.
                    mBankIndexesPrev.Clear();
                    mShowIndexesPrev.Clear();
                }
            }
            else
            {
                if (banks.Count == 0 && shows.Count == 0)
                {
                    mPlaying = false;
                    clearStarted(action, actions);
                    mNextTime = time.Time + 1;
                    return;
                }
                else
                {
                    // With no repeat, the active show is inactivated before the new pass starts.
                    clearStarted(action, actions);
                    mBankIndexesPrev.Clear();
                    mShowIndexesPrev.Clear();
                }
            }


        }

        // Choose the scene duration

        long nt;

        // A show uses its timeline duration when that is positive and otherwise its own Duration,
        // while a scene uses its Duration, or 0 when GetScene returns null.
        if (mDurationMode == DemoDurationMode.ORIGINAL)	// duration of the started show or scene
        {
            if (nextShowIndex >= 0)
            {
                ScenePreview show = workspace.WEShows.Shows[nextShowIndex];

                if (show.Timeline != null && show.Timeline.GetDuration() > 0)
                {
                    nt = show.Timeline.GetDuration();
                }
                else
                {
                    nt = show.Duration;
                }
            }
            else if (nextSceneInfo.BankIndexValue >= 0)
            {
                Scene? bankScene = workspace.WEBanks.GetScene(nextSceneInfo);
                nt = bankScene?.Duration ?? 0;
            }
            else
            {
                nt = mDurationMax == mDurationMin ? mDurationMin : mRandom.Next((int)mDurationMin, (int)mDurationMax + 1);
            }

            // Nonpositive durations become 1 so mNextTime always moves past the current stamp.
            if (nt <= 0)
            {
                nt = 1;   // events must always be later in time than current
            }
        }
        else              // duration between minimum and maximum
        {
            if (mDurationMax == mDurationMin)
            {
                nt = mDurationMin;
            }
            else
            {
                nt = mRandom.Next((int)mDurationMin, (int)mDurationMax + 1);
            }
        }

        mNextTime = time.Time + nt;

        // Setting mStartedShow makes the next due Advance take the stop branch, which is how
        // ALWAYS ends after one item.
        if (mRepeatMode == DemoRepeatKind.ALWAYS)
        {
            mStartedShow = true;
        }

    }

    /// <summary>
    /// The first parameter is the triggering stamp, attached to the inactivation entry; nothing is
    /// emitted when no show is active.
    /// </summary>
    void clearStarted(XmlPersistableObject time, List<CommandEntry2> actions)
    {
        if (mLastStartedShowIndex >= 0)
        {
            actions.Add(new CommandEntry2(time, new ShowControl(mLastStartedShowIndex, ShowControl.Type.INACTIVATE, 0, false, true)));
            mLastStartedShowIndex = -1;
        }
    }

    /// <summary>
    /// The previous show is inactivated first, the scene joins the pass history, and only the scene
    /// remains recorded as last started.
    /// </summary>
    void startScene(XmlPersistableObject time, List<CommandEntry2> actions, SceneKey sceneInfo)
    {
        clearStarted(time, actions);
        actions.Add(new CommandEntry2(time, new SceneControl(sceneInfo, true, true, true)));
        mBankIndexesPrev.Add(sceneInfo);
        mLastStartedBank = sceneInfo;
        mLastStartedShowIndex2 = -1;
    }

    /// <summary>
    /// Unlike a scene, a show stays active, so its index is kept for a later inactivation as well
    /// as for the pass history.
    /// </summary>
    void startShow(XmlPersistableObject time, List<CommandEntry2> actions, int showIndex)
    {
        clearStarted(time, actions);
        actions.Add(new CommandEntry2(time, new ShowControl(showIndex, ShowControl.Type.ACTIVATE, 0, false, true)));
        mLastStartedShowIndex = showIndex;
        mShowIndexesPrev.Add(showIndex);
        mLastStartedShowIndex2 = showIndex;
        mLastStartedBank = default(SceneKey);
    }

    /// <summary>
    /// Modes are written as their integer values and flags as bool.ToString; the bank and show
    /// selections write into their own DemoBanks and DemoShows child elements.
    /// </summary>
    public void Save(XmlSaveFile xmlSaveFile, XmlElement demoElement)
    {
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, demoElement, "Name", mName);
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, demoElement, "DurationMin", mDurationMin.ToString());
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, demoElement, "DurationMax", mDurationMax.ToString());
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, demoElement, "CountOfIgnored", mCountOfIgnored.ToString());
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, demoElement, "IsActive", mActive.ToString());
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, demoElement, "NextTime", mNextTime.ToString());
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, demoElement, "SelectionMode", ((int)mSelectionMode).ToString());
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, demoElement, "DurationMode", ((int)mDurationMode).ToString());
        XmlUtils.AppendElement(xmlSaveFile.XmlDoc, demoElement, "IsPlaying", mPlaying.ToString());

        var banksElement = xmlSaveFile.XmlDoc.CreateElement("DemoBanks");
        mBanks.WriteToXml(xmlSaveFile, banksElement);
        demoElement.AppendChild(banksElement);

        var showsElement = xmlSaveFile.XmlDoc.CreateElement("DemoShows");
        mShows.SaveXml(xmlSaveFile, showsElement);
        demoElement.AppendChild(showsElement);
    }

    /// <summary>
    /// Reset runs first, so any element absent from the file keeps its default. Each child is tried
    /// against the known names in turn, the first match moves on to the next child, and unknown
    /// names are ignored. Flags are loaded into fields directly, so no change events are raised.
    /// </summary>
    public void Load(XmlLoadFile xmlLoadFile, XmlNode demoNode)
    {
        Reset();

        foreach (XmlNode node in demoNode.ChildNodes)
        {
            if (XmlUtils.TryToLoadString(node, "Name", ref mName))
            {
                continue;
            }

            if (XmlUtils.TryToLoadBool(node, "IsActive", ref mActive))
            {
                continue;
            }

            // Both durations accept 0 up to long.MaxValue here, and nothing checks them against
            // each other.
            if (XmlUtils.TryToLoadInt64(node, "DurationMin", 0, long.MaxValue, ref mDurationMin))
            {
                continue;
            }

            if (XmlUtils.TryToLoadInt64(node, "DurationMax", 0, long.MaxValue, ref mDurationMax))
            {
                continue;
            }

            if (XmlUtils.TryToLoadInt(node, "CountOfIgnored", 0, int.MaxValue, ref mCountOfIgnored))
            {
                continue;
            }

            if (XmlUtils.TryToLoadInt64(node, "NextTime", 0, long.MaxValue, ref mNextTime))
            {
                continue;
            }

            // The stored integer is cast back to the enum.
            if (XmlUtils.TryToLoadEnumAsInt(node, "SelectionMode", typeof(DemoSelectionMode), out int selectionModeAsInt))
            {
                mSelectionMode = (DemoSelectionMode)selectionModeAsInt;
                continue;
            }

            if (XmlUtils.TryToLoadEnumAsInt(node, "DurationMode", typeof(DemoDurationMode), out int durationModeAsInt))
            {
                mDurationMode = (DemoDurationMode)durationModeAsInt;
                continue;
            }

            if (XmlUtils.TryToLoadBool(node, "IsPlaying", ref mPlaying))
            {
                continue;
            }

            // The existing selection objects read their own content in place, so their Demo
            // references are kept.
            if (node.Name == "DemoBanks")
            {
                mBanks.ReadFromXml(xmlLoadFile, node);
            }
            else if (node.Name == "DemoShows")
            {
                mShows.LoadXml(xmlLoadFile, node);
            }
        }
    }
}
