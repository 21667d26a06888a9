using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// Model for the list of grids.
/// </summary>
public sealed class GridCollection : ReactiveObject, IModule
{
    /// <summary>
    /// List of grids
    /// </summary>
    private AvaloniaList<AnnotationElement> gridsList = new AvaloniaList<AnnotationElement>();

    /// <summary>
    /// Does the grid function
    /// </summary>
    private bool m_gridsEnabled;

    /// <summary>
    /// Label for the grids enabled field
    /// </summary>
    public string GridsEnabledLabel
    {
        get
        {
            if (m_gridsEnabled)
                return "Is On";

            return "Is Off";
        }
    }

    /// <summary>
    /// Name of the module
    /// </summary>
    public string Name => "Grids";

    /// <summary>
    /// List of grids
    /// </summary>
    public AvaloniaList<AnnotationElement> Grids => gridsList;

    /// <summary>
    /// Does the grid function
    /// </summary>
    public bool GridsEnabled
    {
        get => m_gridsEnabled;
        set
        {
            if (m_gridsEnabled != value)
            {
                m_gridsEnabled = value;
                this.RaisePropertyChanged("GridsEnabled");
                this.RaisePropertyChanged("GridsEnabledReadonly");
                this.RaisePropertyChanged("GridsEnabledLabel");
            }
        }
    }

    /// <summary>
    /// Does the grid function
    /// </summary>
    public bool GridsEnabledReadonly => m_gridsEnabled;

    /// <summary>
    /// The index of the default grid
    /// </summary>
    public int DefaultGridIndex => 0;

    /// <summary>
    /// The default grid
    /// </summary>
    public AnnotationElement DefaultGrid
    {
        get
        {
            int defaultGridIndex = DefaultGridIndex;
            // DefaultGridIndex is always 0, so this is null only when the list is empty.
            if (defaultGridIndex >= gridsList.Count)
            {
                return null;
            }

            return gridsList[DefaultGridIndex];
        }
    }

    /// <summary>
    /// Initializes the class
    /// </summary>
    public void Init() { }

    /// <summary>
    /// Closes the class
    /// </summary>
    public void CloseSoftware() { }

    /// <summary>
    /// Clears the class
    /// </summary>
    public void Preclear() { }

    /// <summary>
    /// Maps the location inside a grid based on the nodes percentage
    /// </summary>
    /// <param name="gridX">x position of the node in the grid</param>
    /// <param name="gridY">y position of the node in the grid</param>
    /// <param name="percentage">the percentage of the grid s the node exists over</param>
    public void ApplyToActiveGrid(ref float gridX, ref float gridY, float percentage)
    {
        AnnotationElement grid = null;
        // Walks from the last grid to the first, so later grids take priority. It stops at the
        // first active grid whose MapGridXY returns true. DefaultGrid2 grids are skipped unless
        // grids are enabled.
        foreach (AnnotationElement grid2 in gridsList.Reverse<AnnotationElement>())
        {
            if (grid2.IsActive)
            {
                grid = grid2;
                if ((!(grid is DefaultGrid2) || m_gridsEnabled) && grid.MapGridXY(ref gridX, ref gridY, percentage))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Maps the grid in the x position based on the nodes percentage
    /// </summary>
    /// <param name="gridX">x position of the node in the grid</param>
    /// <param name="percentage">the percentage of the grid s the node exists over</param>
    public void ApplyToActiveGridFirstAxis(ref float gridX, float percentage)
    {
        AnnotationElement grid = null;
        // The second axis is fed 0 and its result is discarded, so only x is mapped.
        float gridY = 0f;
        foreach (AnnotationElement grid2 in gridsList.Reverse<AnnotationElement>())
        {
            if (grid2.IsActive)
            {
                grid = grid2;
                if ((!(grid is DefaultGrid2) || m_gridsEnabled) && grid.MapGridXY(ref gridX, ref gridY, percentage))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Maps the grid in the y position based on the nodes percentage
    /// </summary>
    /// <param name="gridY">y position of the node in the grid</param>
    /// <param name="percentage">the percentage of the grid s the node exists over</param>
    public void ApplyToActiveGridSecondAxis(ref float gridY, float percentage)
    {
        AnnotationElement grid = null;
        // The first axis is fed 0 and its result is discarded, so only y is mapped.
        float gridX = 0f;
        foreach (AnnotationElement grid2 in gridsList.Reverse<AnnotationElement>())
        {
            if (grid2.IsActive)
            {
                grid = grid2;
                if ((!(grid is DefaultGrid2) || m_gridsEnabled) && grid.MapGridXY(ref gridX, ref gridY, percentage))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Adds a grid to the list
    /// </summary>
    /// <param name="grid">grid instance</param>
    public void AddGrid(AnnotationElement grid)
    {
        gridsList.Add(grid);
        this.RaisePropertyChanged("Grids");
    }

    /// <summary>
    /// Inserts a grid into the list
    /// </summary>
    /// <param name="index">insert index</param>
    /// <param name="grid">grid to insert</param>
    public void InsertGrid(int index, AnnotationElement grid)
    {
        gridsList.Insert(index, grid);
        this.RaisePropertyChanged("Grids");
    }

    /// <summary>
    /// Removes a grid from the list
    /// </summary>
    /// <param name="index">remove index</param>
    public void RemoveGridAt(int index)
    {
        gridsList.RemoveAt(index);
        this.RaisePropertyChanged("Grids");
    }

    /// <summary>
    /// Clears the grid list
    /// </summary>
    public void Clear()
    {
        gridsList.Clear();
        this.RaisePropertyChanged("Grids");
    }

    /// <summary>
    /// Saves the grids to an XML file
    /// </summary>
    /// <param name="savefile">savefile that is being saved to</param>
    /// <param name="root">root XML node of the file</param>
    public void Save(XmlSaveFile savefile, XmlElement root)
    {
        foreach (AnnotationElement item in gridsList)
        {
            // Each grid is written under "Grid". The cast throws if a grid does not implement
            // IPlugin.
            PluginUtils.SavePlugin("Grid", (IPlugin)item, savefile, root);
        }
    }

    /// <summary>
    /// Loads the grid(s) from a XML file
    /// </summary>
    /// <param name="lf">load file instance</param>
    /// <param name="nP">XML node that the grid exists under</param>
    public void Load(XmlLoadFile lf, XmlNode nP)
    {
        // Clear raises Grids once. Later adds go straight to the list and raise only the list's
        // own collection events. Children that fail to load are skipped.
        Clear();
        foreach (XmlNode childNode in nP.ChildNodes)
        {
            if (PluginUtils.TryToLoadPlugin("Grid", lf, childNode, typeof(AnnotationElement), System.Reflection.Assembly.GetExecutingAssembly(), out IPlugin plugin))
            {
                AnnotationElement grid = (AnnotationElement)plugin;
                gridsList.Add(grid);
            }
        }
    }

    /// <summary>
    /// Copies a grids list from another
    /// </summary>
    /// <param name="s">source list that will copy</param>
    public void Copy(IModule s)
    {
        Clear();
        // The source must be a GridCollection, otherwise "as" yields null and this throws. Clones
        // are added rather than the source grids. GridsEnabled is not copied.
        foreach (AnnotationElement item in (s as GridCollection).Grids)
        {
            gridsList.Add(item.Clone());
        }
    }
}
