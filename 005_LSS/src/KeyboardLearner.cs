using Avalonia.Collections;
using Avalonia.Input;
using LSS.Commands.Controls.Keyboards;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#nullable disable
/// <summary>
/// Class to store key commands that have been learnt but that have not been processed yet.
/// </summary>
public sealed class KeyboardLearner : ControlSourceBase
{
  /// <summary>Stores keys that have been pressed for learning.</summary>
  private List<Key> learningOnKeys = new List<Key>();
  /// <summary>Stores keys that have been released for learning.</summary>
  private List<Key> learningOffKeys = new List<Key>();
  /// <summary>Stores indices of learning key commands.</summary>
  private AvaloniaList<int> learningKeyCommandIndices = new AvaloniaList<int>();

  /// <summary>Gets all currently learning key commands.</summary>
  public AvaloniaList<KeyboardCommand> LearningKeyCommands
  {
    // The property and every method marked Synchronized lock on this instance, the same monitor
    // that AppendLearnedCommands takes with lock (this), so they never run at the same time.
    [MethodImpl(MethodImplOptions.Synchronized)] get
    {
      AvaloniaList<KeyboardCommand> learningKeyCommands = new AvaloniaList<KeyboardCommand>();
      KeyboardController keyboard = ApplicationController.GetInstance().Context.Workspace.WEControls.Keyboard;
      foreach (int commandIndex in this.learningKeyCommandIndices)
      {
        // Indices are stored rather than commands, so this reflects whatever command sits at that
        // position in the keyboard now; an index of -1 from a failed IndexOf would throw here.
        KeyboardCommand keyCommand = keyboard.KeyCommands[commandIndex];
        learningKeyCommands.Add(keyCommand);
      }
      return learningKeyCommands;
    }
  }

  /// <summary>
  /// Gets a value indicating if we are currently learning key commands.
  /// </summary>
  public bool IsLearning
  {
    [MethodImpl(MethodImplOptions.Synchronized)] get => this.learningKeyCommandIndices.Count != 0;
  }

  public override void OnActivated()
  {
  }

  public override void OnDeactivated()
  {
  }

  /// <summary>
  /// Sets commands that match the learning into the action queue.
  /// </summary>
  public override void AppendLearnedCommands(ref List<IEditCommand> actionItems, long time)
  {
    KeyboardController keyboard;
    // The keyboard is cloned under the read lock so scene lookup below works on a stable copy
    // after the lock is released.
    using (LockManager.Instance.ReadLock())
      keyboard = (KeyboardController) ApplicationController.GetInstance().Context.Workspace.WEControls.Keyboard.Clone();
    lock (this)
    {
      // While learning, key presses are bound to commands instead of triggering scenes; the n-th
      // pressed key goes to the n-th learning command and extra presses are dropped.
      if (this.learningKeyCommandIndices.Count != 0)
      {
        // Released keys play no part while learning; they are only cleared at the end.
        for (int index = 0; index < this.learningOnKeys.Count; ++index)
        {
          Key learningOnKey = this.learningOnKeys[index];
          if (index < this.learningKeyCommandIndices.Count)
          {
            int learningKeyCommandIndex = this.learningKeyCommandIndices[index];
            actionItems.Add(new LearnKeyboardCommand(learningKeyCommandIndex, learningOnKey));
          }
        }
      }
      else
      {
        List<RenderItem> scenes = new List<RenderItem>();
        foreach (Key learningOnKey in this.learningOnKeys)
          keyboard.AddKeyEventToScenes(ref scenes, new KeyboardCommand(learningOnKey, true, true, null));
        foreach (Key learningOffKey in this.learningOffKeys)
          keyboard.AddKeyEventToScenes(ref scenes, new KeyboardCommand(learningOffKey, false, true, null));
        // Scenes are executed here and also queued as actions, so both happen in the same pass
        // over the recorded keys.
        this.Execute(scenes);
        foreach (RenderItem scene in scenes)
          actionItems.Add(scene.CreateAction);
      }
      // Both key lists are emptied on every call, whichever branch ran, so each key is processed
      // at most once.
      this.learningOnKeys.Clear();
      this.learningOffKeys.Clear();
    }
  }

  /// <summary>
  /// Adds a key that should be learnt for pressing.
  /// </summary>
  [MethodImpl(MethodImplOptions.Synchronized)]
  public void RecordKeyPress(Key key) => this.learningOnKeys.Add(key);

  /// <summary>
  /// Adds a key that should be learnt for releasing.
  /// </summary>
  [MethodImpl(MethodImplOptions.Synchronized)]
  public void RecordKeyRelease(Key key) => this.learningOffKeys.Add(key);

  /// <summary>Adds a learning key command.</summary>
  [MethodImpl(MethodImplOptions.Synchronized)]
  public void SetLearningCommand(KeyboardCommand keyCommand)
  {
    // Replaces any earlier learning set, so only this one command is being learned.
    this.learningKeyCommandIndices.Clear();
    KeyboardController keyboard = ApplicationController.GetInstance().Context.Workspace.WEControls.Keyboard;
    // IndexOf returns -1 when the command is not in the keyboard's list, and that -1 is stored as
    // is.
    int num = keyboard.KeyCommands.IndexOf(keyCommand);
    this.learningKeyCommandIndices.Add(num);
    // Property change notices are posted to the UI thread because these methods may be called from
    // other threads.
    UiDispatcher.Post2((Action<object>) (_ =>
    {
      this.RaisePropertyChanged("LearningKeyCommands");
      this.RaisePropertyChanged("IsLearning");
    }), null);
  }

  /// <summary>Adds a learning key command.</summary>
  [MethodImpl(MethodImplOptions.Synchronized)]
  public void SetLearningCommands(IList<KeyboardCommand> keyCommands)
  {
    KeyboardController keyboard = ApplicationController.GetInstance().Context.Workspace.WEControls.Keyboard;
    this.learningKeyCommandIndices.Clear();
    foreach (KeyboardCommand keyCommand in keyCommands)
    {
      int num = keyboard.KeyCommands.IndexOf(keyCommand);
      this.learningKeyCommandIndices.Add(num);
    }
    UiDispatcher.Post2((Action<object>) (_ =>
    {
      this.RaisePropertyChanged("LearningKeyCommands");
      this.RaisePropertyChanged("IsLearning");
    }), null);
  }

  /// <summary>Removes a learning key command.</summary>
  [MethodImpl(MethodImplOptions.Synchronized)]
  public void RemoveLearningCommand(KeyboardCommand keyCommand)
  {
    KeyboardController keyboard = ApplicationController.GetInstance().Context.Workspace.WEControls.Keyboard;
    int num = keyboard.KeyCommands.IndexOf(keyCommand);
    // Remove drops only the first matching index; an index added twice stays once.
    this.learningKeyCommandIndices.Remove(num);
    UiDispatcher.Post2((Action<object>) (_ =>
    {
      this.RaisePropertyChanged("LearningKeyCommands");
      this.RaisePropertyChanged("IsLearning");
    }), null);
  }

  /// <summary>
  /// Clears learning key commands without any action happening.
  /// </summary>
  [MethodImpl(MethodImplOptions.Synchronized)]
  public void ClearLearningCommands()
  {
    this.learningKeyCommandIndices.Clear();
    UiDispatcher.Post2((Action<object>) (_ =>
    {
      this.RaisePropertyChanged("LearningKeyCommands");
      this.RaisePropertyChanged("IsLearning");
    }), null);
  }
}
