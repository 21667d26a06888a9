/*
 * Holds the ordered list of scene banks as a ReactiveUI module and answers lookups over it: banks
 * by name, reference or index, scenes by a SceneAddress of scene and bank index, and a flat
 * bank-major list of every scene. Mutating methods change the list, then raise property-changed
 * for both Banks and BanksReadonly, which expose the same list. Save writes one Bank element per
 * bank, Load adds banks whose own Load succeeds, and Copy rebuilds the list from clones.
 */
using Avalonia.Collections;
using LSS.Commands.Controls;
using FenbeRa.FileUtils;
using System;
using System.Collections.Generic;
using System.Xml;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class BankCollection : ReactiveObject, IModule
{
    AvaloniaList<SceneBank> banks = new AvaloniaList<SceneBank>();
    /// <summary>
    /// One instance of each of five command types, built with empty or zero arguments; outside this
    /// class the list is only reachable read-only, through SupportedSceneCommands.
    /// </summary>
    AvaloniaList<IEditCommand> supportedSceneCommands = new AvaloniaList<IEditCommand>
    {
        new ShowControl(0, ShowControl.Type.Bass, 0L, false),
        new ActivateDemo(0, true),
        new ExecuteProgram("", ""),
        new PlaySound(""),
        new StopSound(),
    };

    public string Name => "Banks";
    public AvaloniaList<SceneBank> Banks => banks;
    public IAvaloniaReadOnlyList<SceneBank> BanksReadonly => banks;

    public IAvaloniaReadOnlyList<IEditCommand> SupportedSceneCommands => supportedSceneCommands;

    public int Count => banks.Count;

    public SceneBank this[int i] => banks[i];

    /// <summary>
    /// Linear search by NameReadonly; the first matching bank wins, and null comes back when none
    /// matches or the list is empty.
    /// </summary>
    public SceneBank this[string name]
    {
        get
        {
            SceneBank ret = null;

            foreach (SceneBank b in banks)
            {
                ret = b;

                if (ret.NameReadonly == name)
                {
                    return ret;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Builds a new array on every read, bank-major: with two banks holding two and one scenes it
    /// yields start/end index pairs (0,0), (0,1), (1,0), each carrying its bank as source and scene
    /// as target.
    /// </summary>
    public LedSegment[] AllScenes
    {
        get
        {
            List<LedSegment> ret = new List<LedSegment>();

            for (int bi = 0; bi < banks.Count; bi++)
            {
                SceneBank bank = banks[bi];

                for (int si = 0; si < bank.Scenes.Count; si++)
                {
                    SceneItem scene = bank.Scenes[si];
                    LedSegment pair = default(LedSegment);
                    pair.SetStartIndex(bi);
                    pair.SetEndIndex(si);
                    pair.SetSource(bank);
                    pair.SetTarget(scene);
                    ret.Add(pair);
                }
            }

            LedSegment[] asArray = new LedSegment[ret.Count];
            for (int i = 0; i < ret.Count; i++)
            {
                asArray[i] = ret[i];
            }

            return asArray;
        }
    }

    /// <summary>
    /// The first bank holding the scene wins; SceneAddress takes the scene index first and the bank
    /// index second, and (-1, -1) means not found.
    /// </summary>
    public SceneAddress FindSceneLocation(SceneItem scene)
    {
        for (int i = 0; i < banks.Count; i++)
        {
            int sceneIndex = banks[i].IndexOfScene(scene);

            if (sceneIndex != -1)
            {
                return new SceneAddress(sceneIndex, i);
            }
        }

        return new SceneAddress(-1, -1);
    }

    /// <summary>
    /// Appends one address per scene of the given bank; an out-of-range bank index leaves values
    /// unchanged.
    /// </summary>
    public void AddSceneLocations(ref List<SceneAddress> values, int bankIndex)
    {
        if (bankIndex < 0 || banks.Count <= bankIndex)
        {
            return;
        }

        SceneBank bank = banks[bankIndex];
        for (int i = 0; i < bank.Scenes.Count; i++)
        {
            values.Add(new SceneAddress(i, bankIndex));
        }
    }

    /// <summary>
    /// Returns null when either index is out of range, so the (-1, -1) result of FindSceneLocation
    /// can be passed straight in.
    /// </summary>
    public SceneItem GetScene(SceneAddress position)
    {
        if (position.BankIndex < 0 || banks.Count <= position.BankIndex)
        {
            return null;
        }

        SceneBank bank = banks[position.BankIndex];
        if (position.SceneIndex < 0 || bank.Scenes.Count <= position.SceneIndex)
        {
            return null;
        }

        return bank.Scenes[position.SceneIndex];
    }

    /// <summary>
    /// Searches the scene currently being edited in the application context, not the banks of this
    /// collection; kinds other than StartCommand and StopCommand give -1.
    /// </summary>
    public int IndexOfCommand(CommandSlot com, ChannelKind type)
    {
        SceneItem scene = ApplicationController.GetInstance().Context.SceneForEdit;

        if (type == ChannelKind.StartCommand)
        {
            return scene.StartCommands.IndexOf(com);
        }

        if (type == ChannelKind.StopCommand)
        {
            return scene.StopCommands.IndexOf(com);
        }

        return -1;
    }

    public int IndexOfBankName(string name)
    {
        for (int i = 0; i < banks.Count; i++)
        {
            if (banks[i].NameReadonly == name)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Matches by reference, so a clone equal in content to a stored bank is not found.
    /// </summary>
    public int IndexOfBank(SceneBank bank)
    {
        for (int i = 0; i < banks.Count; i++)
        {
            if ((object)banks[i] == (object)bank)
            {
                return i;
            }
        }

        return -1;
    }

    //Returns trues if there is any bank in this software behavior with the same name
    public bool ContainsBankName(string experimentName)
    {
        return IndexOfBankName(experimentName) != -1;
    }

    public void InsertBank(int index, SceneBank bank)
    {
        // index may equal Count, which appends; anything outside 0..Count is ignored without
        // notice.
        if (index < 0 || banks.Count < index)
        {
            return;
        }

        banks.Insert(index, bank);

        this.RaisePropertyChanged("Banks");
        this.RaisePropertyChanged("BanksReadonly");
    }

    public void RemoveBankAt(int index)
    {
        if (index < 0 || banks.Count <= index)
        {
            return;
        }

        banks.RemoveAt(index);

        this.RaisePropertyChanged("Banks");
        this.RaisePropertyChanged("BanksReadonly");
    }

    public void RemoveSceneFromBanks(int index)
    {
        foreach (SceneBank bank in banks)
        {
            bank.ApplyToScenes(index);
        }
    }

    public void AddBank(SceneBank bank)
    {
        banks.Add(bank);

        this.RaisePropertyChanged("Banks");
        this.RaisePropertyChanged("BanksReadonly");
    }

    public void RemoveBank(SceneBank bank)
    {
        banks.Remove(bank);

        this.RaisePropertyChanged("Banks");
        this.RaisePropertyChanged("BanksReadonly");
    }

    public void Init()
    {
       
    }

    public void CloseSoftware()
    {

    }

    public void Save(XmlSaveFile saveFile, XmlElement element)
    {
        foreach (SceneBank bank in banks)
        {
            // Created from saveFile's document because XmlNode.AppendChild accepts only nodes
            // belonging to the same document as element.
            XmlElement bankElement = saveFile.XmlDoc.CreateElement("Bank");
            bank.Save(saveFile, bankElement);
            element.AppendChild(bankElement);
        }
    }

    public void Load(XmlLoadFile loadFile, XmlNode rootNode)
    {
        // Skips non-Bank children, drops banks whose Load returns false, and adds to banks already
        // present without raising property-changed.
        foreach (XmlNode node in rootNode.ChildNodes)
        {
            if (node.Name != "Bank")
            {
                continue;
            }

            SceneBank bank = new SceneBank();
            if (bank.Load(loadFile, node))
            {
                banks.Add(bank);
            }
        }
    }

    public void Preclear()
    {
   
    }

    public void Clear()
    {
        foreach (SceneBank bank in banks)
        {
            bank.ClearScenes();
        }

        banks.Clear();

        this.RaisePropertyChanged("Banks");
        this.RaisePropertyChanged("BanksReadonly");
    }

    //Copyies from one SoftwareBehavior to another
    public void Copy(IModule toCopy)
    {
        // Clearing first means copying a collection onto itself leaves it empty; toCopy must be a
        // BankCollection, since any other module makes behavior null and the loop throws.
        Clear();

        BankCollection behavior = toCopy as BankCollection;
        foreach (SceneBank bank in behavior.Banks)
        {
            banks.Add(bank.Clone());
        }

        this.RaisePropertyChanged("Banks");
        this.RaisePropertyChanged("BanksReadonly");

    }

    public string EnsureUniqueName(string name)
    {
        // Trailing white space is removed, then the name's counter is raised until BankNameExists
        // finds no bank with it.
        name = FilePaths.RemoveLastWhiteSpaces(name);

        while (BankNameExists(name))
        {
            name = FilePaths.IncrementCounterForName(name);
        }

        return name;
    }

    public bool BankNameExists(string name)
    {
        foreach (SceneBank bank in banks)
        {
            // Compares Name, whereas IndexOfBankName and ContainsBankName compare NameReadonly.
            if (bank.Name == name)
            {
                return true;
            }
        }

        return false;
    }
}
