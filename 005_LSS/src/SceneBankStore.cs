/*
 * Holds the workspace's scene banks as an observable list and answers lookups by index, by name,
 * by scene or by a combined key. The key's constructor takes the scene index first and the bank
 * index second. Lookups return null or -1 instead of throwing when out of range. Insert, add,
 * remove, clear and copy raise notifications for both Banks and BanksReadonly, which expose the
 * same list. Save and Load write and read one Bank XML element per bank.
 */
global using BankCollection = SceneBankStore;
using Avalonia.Collections;
using LSS.Commands.Controls;
using FenbeRa.FileUtils;
using FenbeRa.Xml;
using ReactiveUI;
using System.Collections.Generic;
using System.Xml;

public sealed class SceneBankStore : ReactiveObject, IModule
{
    AvaloniaList<SceneBank> _Banks = new();

    /// <summary>
    /// One instance of each of five command types a scene can carry, built with empty or zero
    /// arguments and exposed read-only through SupportedSceneCommands.
    /// </summary>
    AvaloniaList<CommandBase2> _SupportedSceneCommands =
    [
        new ShowControl(0, ShowControl.Type.Start, 0L, false, false),
        new ActivateDemo(0, true),
        new ExecuteProgram("", ""),
        new PlaySound(""),
        new StopSound(),
    ];

    public SceneBankStore()
    {

    }

    public string Name
    {
        get
        {
            return "Banks";
        }
    }

    public AvaloniaList<SceneBank> Banks
    {
        get
        {
            return _Banks;
        }
    }

    public IAvaloniaReadOnlyList<SceneBank> BanksReadonly
    {
        get
        {
            return _Banks;
        }
    }

    public IAvaloniaReadOnlyList<CommandBase2> SupportedSceneCommands
    {
        get
        {
            return _SupportedSceneCommands;
        }
    }

    public int Count
    {
        get
        {
            return _Banks.Count;
        }
    }

    public SceneBank this[int Index]
    {
        get
        {
            return _Banks[Index];
        }
    }

    /// <summary>
    /// Compares NameReadonly using ordinal string equality and returns the first matching bank, or
    /// null if none matches. BankNameExists compares the Name property instead.
    /// </summary>
    public SceneBank this[string Name]
    {
        get
        {
            foreach (SceneBank B in _Banks)
            {
                if (B.NameReadonly == Name)
                {
                    return B;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Builds a new flat array on every read, with the row set to the bank index and the column to
    /// the scene index. For example, banks holding 2 and 3 scenes give five slots: (0,0), (0,1),
    /// (1,0), (1,1), (1,2), each carrying its bank and scene.
    /// </summary>
    public StripSlot[] AllScenes
    {
        get
        {
            List<StripSlot> AllScenes = new();

            for (int bi = 0; bi < _Banks.Count; bi++)
            {
                SceneBank bk = _Banks[bi];

                for (int si = 0; si < bk.Scenes.Count; si++)
                {
                    Scene sc = bk.Scenes[si];

                    StripSlot Slot = default;

                    Slot.SetRowIndex(bi);

                    Slot.SetColumnIndex(si);

                    Slot.SetPayload(bk);

                    Slot.SetSource(sc);

                    AllScenes.Add(Slot);
                }
            }

            StripSlot[] Res = new StripSlot[AllScenes.Count];

            for (int i = 0; i < AllScenes.Count; i++)
            {
                Res[i] = AllScenes[i];
            }

            return Res;
        }
    }

    /// <summary>
    /// Searches the banks in order and returns the first hit. A scene found in no bank gives
    /// SceneKey(-1, -1).
    /// </summary>
    public SceneKey FindSceneLocation(Scene Scene)
    {
        for (int bi = 0; bi < _Banks.Count; bi++)
        {
            int si = _Banks[bi].IndexOfScene(Scene);

            if (si != -1)
            {
                return new SceneKey(si, bi);
            }
        }

        return new SceneKey(-1, -1);
    }

    /// <summary>
    /// Puts the scene in place of the scene of the same name, in the first bank holding one; with
    /// no such scene the banks stay as they are.
    /// </summary>
    public void ReplaceSceneWithId(Scene scene)
    {
        foreach (SceneBank bank in _Banks)
        {
            int index = bank.IndexOfScene(scene.Name);
            if (index == -1)
                continue;
            // Removing and then inserting at the same index keeps the replacement in the old
            // scene's slot.
            bank.RemoveSceneAt(index, false);
            bank.InsertScene(index, scene);
            return;
        }
    }

    /// <summary>
    /// Appends one key per scene of the given bank without clearing the list first, so calls for
    /// several banks accumulate. A bank index out of range adds nothing.
    /// </summary>
    public void CollectScenesInBank(ref List<SceneKey> SceneAndBankIndexes, int BankIndex)
    {
        if (BankIndex < 0 || _Banks.Count <= BankIndex)
        {
            return;
        }

        SceneBank bk = _Banks[BankIndex];

        for (int si = 0; si < bk.Scenes.Count; si++)
        {
            SceneAndBankIndexes.Add(new SceneKey(si, BankIndex));
        }
    }

    // The names the callers give GetScene, FindSceneLocation, CollectScenesInBank, AddBank and
    // EnsureUniqueBankName.
    public Scene GetSceneByKey(SceneKey address) => GetScene(address);
    public Scene GetSceneItem(SceneKey address) => GetScene(address);
    public Scene FindItem(SceneKey address) => GetScene(address);
    public Scene FindScene(SceneKey address) => GetScene(address);
    public Scene GetBank(SceneKey address) => GetScene(address);
    public Scene GetBankConfig(SceneKey address) => GetScene(address);
    public Scene GetSceneNodes(SceneKey address) => GetScene(address);
    public Scene GetZerobankByIndexes(SceneKey address) => GetScene(address);
    public Scene GetWEBank(SceneKey address) => GetScene(address);
    public SceneKey GetWEBank(Scene scene) => FindSceneLocation(scene);
    public SceneKey GetStepByWEBankType(Scene scene) => FindSceneLocation(scene);
    public SceneKey GetWindowsEngineSceneAddress(Scene scene) => FindSceneLocation(scene);
    public void addScenesSceneness(ref List<SceneKey> sceneKeys, int bankIndex) => CollectScenesInBank(ref sceneKeys, bankIndex);
    public void add(SceneBank bank) => AddBank(bank);
    public void Add(SceneBank bank) => AddBank(bank);
    public string GetUniqueBankName(string name) => EnsureUniqueBankName(name);
    // The same under the short names of the other name set's files (kbc in McpCommands, ife in
    // WorkspaceLoader.2 where WorkspaceLoader has AddBank, kbk in MainWindow, ieu in
    // SceneStartCommandsWindow where SceneEndCommandsWindow has GetWindowsEngineSceneAddress).
    public Scene kbc(SceneKey address) => GetScene(address);
    public void ife(SceneBank bank) => AddBank(bank);
    public void kbk(SceneBank bank) => AddBank(bank);
    public SceneKey ieu(Scene scene) => FindSceneLocation(scene);
    // The banks a new workspace's main window loads the contents of (MainWindow's new-workspace
    // handlers): a bank holds no loaded flag, so every bank.
    public IEnumerable<SceneBank> hvb() => Banks;

    /// <summary>
    /// Each index is range-checked in turn, and either one out of range gives null. The (-1, -1)
    /// key from FindSceneLocation is therefore accepted.
    /// </summary>
    public Scene GetScene(SceneKey SceneAndBankIndex)
    {
        if (SceneAndBankIndex.BankIndex < 0 || _Banks.Count <= SceneAndBankIndex.BankIndex)
        {
            return null;
        }

        SceneBank bk = _Banks[SceneAndBankIndex.BankIndex];

        if (SceneAndBankIndex.SceneIndex < 0 || bk.Scenes.Count <= SceneAndBankIndex.SceneIndex)
        {
            return null;
        }

        return bk.Scenes[SceneAndBankIndex.SceneIndex];
    }

    /// <summary>
    /// Looks in the scene being edited in the application context, not in these banks. Only the
    /// Start and Stop lists are searched; any other kind gives -1.
    /// </summary>
    public int IndexOfCommand(CommandBinding PEC, CommandListKind ActionType)
    {
        Scene sc = ApplicationHost.GetInstance().Context.SceneForEdit;

        if (ActionType == CommandListKind.Start)
        {
            return sc.StartCommands.IndexOf(PEC);
        }

        if (ActionType == CommandListKind.Stop)
        {
            return sc.StopCommands.IndexOf(PEC);
        }

        return -1;
    }

    public int IndexOfBankName(string BankName)
    {
        for (int bi = 0; bi < _Banks.Count; bi++)
        {
            if (_Banks[bi].NameReadonly == BankName)
            {
                return bi;
            }
        }

        return -1;
    }

    public int IndexOfBank(SceneBank B)
    {
        for (int i = 0; i < _Banks.Count; i++)
        {
            if (_Banks[i] == B)
            {
                return i;
            }
        }

        return -1;
    }

    public bool HasBankName(string BankName)
    {
        return IndexOfBankName(BankName) != -1;
    }

    /// <summary>
    /// Index may equal Count, which appends. Anything outside 0..Count is ignored without
    /// notification.
    /// </summary>
    public void InsertBank(int Index, SceneBank B)
    {
        if (Index < 0 || _Banks.Count < Index)
        {
            return;
        }

        _Banks.Insert(Index, B);

        this.RaisePropertyChanged("Banks");

        this.RaisePropertyChanged("BanksReadonly");
    }

    public void RemoveBankAt(int Index)
    {
        if (Index < 0 || _Banks.Count <= Index)
        {
            return;
        }

        _Banks.RemoveAt(Index);

        this.RaisePropertyChanged("Banks");

        this.RaisePropertyChanged("BanksReadonly");
    }

    public void ApplyToEachBank(int SceneIndex)
    {
        foreach (SceneBank bk in _Banks)
        {
            bk.ApplyToScenes(SceneIndex);
        }
    }

    /// <summary>
    /// There is no name check, so duplicate names are accepted unless the name was first passed
    /// through EnsureUniqueBankName.
    /// </summary>
    public void AddBank(SceneBank B)
    {
        _Banks.Add(B);

        this.RaisePropertyChanged("Banks");

        this.RaisePropertyChanged("BanksReadonly");
    }

    /// <summary>
    /// Notifications are raised even when the bank was not in the list.
    /// </summary>
    public void RemoveBank(SceneBank B)
    {
        _Banks.Remove(B);

        this.RaisePropertyChanged("Banks");

        this.RaisePropertyChanged("BanksReadonly");
    }

    public void Init()
    {
    }

    public void CloseSoftware()
    {

    }

    /// <summary>
    /// Writes one Bank element per bank, in list order. Each bank fills its element before it is
    /// appended to the parent.
    /// </summary>
    public void Save(XmlSaveFile SaveFile, XmlElement Parent)
    {
        foreach (SceneBank bk in _Banks)
        {
            XmlElement BankE = SaveFile.XmlDoc.CreateElement("Bank");

            bk.Save(SaveFile, BankE);

            Parent.AppendChild(BankE);
        }
    }

    /// <summary>
    /// Skips child nodes not named Bank and drops any bank whose Load returns false. Loaded banks
    /// are appended to any already present, and no Banks or BanksReadonly notification is raised.
    /// </summary>
    public void Load(XmlLoadFile LoadFile, XmlNode Node)
    {
        foreach (XmlNode XmlN in Node.ChildNodes)
        {
            if (XmlN.Name != "Bank")
            {
                continue;
            }

            SceneBank BankToAdd = new SceneBank();

            if (BankToAdd.Load(LoadFile, XmlN))
            {
                _Banks.Add(BankToAdd);
            }
        }
    }

    public void Preclear()
    {

    }

    /// <summary>
    /// Each bank's scenes are cleared before the list itself is emptied.
    /// </summary>
    public void Clear()
    {
        foreach (SceneBank bk in _Banks)
        {
            bk.ClearScenes();
        }

        _Banks.Clear();

        this.RaisePropertyChanged("Banks");

        this.RaisePropertyChanged("BanksReadonly");
    }

    /// <summary>
    /// Starts from an empty store and adds a clone of each of the template's banks. The template
    /// must be a SceneBankStore: for any other type the as-cast yields null and the loop throws.
    /// </summary>
    public void Copy(IModule Template)
    {
        Clear();

        SceneBankStore Src = Template as SceneBankStore;

        foreach (SceneBank b in Src.Banks)
        {
            _Banks.Add(b.Clone());
        }

        this.RaisePropertyChanged("Banks");

        this.RaisePropertyChanged("BanksReadonly");
    }

    /// <summary>
    /// Removes trailing whitespace first, so "Bank " becomes "Bank" when that name is free.
    /// Otherwise it repeats the counter step until it reaches a name no bank uses.
    /// </summary>
    public string EnsureUniqueBankName(string name)
    {
        name = name.RemoveLastWhiteSpaces();

        while (true)
        {
            if (BankNameExists(name))
            {
                name = name.IncrementCounterForName();

                continue;
            }

            break;
        }

        return name;
    }

    public bool BankNameExists(string name)
    {
        foreach (SceneBank bk in _Banks)
        {
            if (bk.Name == name)
            {
                return true;
            }
        }

        return false;
    }
}
