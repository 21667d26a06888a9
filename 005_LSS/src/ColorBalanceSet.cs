/*
 * Keeps an ordered, observable list of color balance presets whose first entry is the shared
 * NoPreset placeholder whenever the list is rebuilt by the constructor, Deactivate, CopyFrom or
 * Load. Callers read the list through Items and change it through the add, insert and remove
 * methods, and each of these raises a change notification for Items. Save writes every entry after
 * index 0 as a ColorBalance element, and Load rebuilds the list from such elements, so the
 * placeholder itself is never stored.
 */
using System;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Xml;
using ReactiveUI;

public class ColorBalanceSet : ReactiveObject
{
    /// <summary>
    /// Backing list exposed read-only through Items; every method here that rebuilds it puts
    /// NoPreset at index 0 first.
    /// </summary>
    protected AvaloniaList<ColorBalancePreset> items = new AvaloniaList<ColorBalancePreset>();

    public ColorBalanceSet()
    {
        this.items.Add( ColorBalancePreset.NoPreset );
        this.RaisePropertyChanged( "Items" );
    }

    public IAvaloniaReadOnlyList<ColorBalancePreset> Items
    {
        get { return this.items; }
    }

    public void Deactivate()
    {
        this.items.Clear();
        this.items.Add( ColorBalancePreset.NoPreset );
        this.RaisePropertyChanged( "Items" );
    }

    public ColorBalanceSet Clone()
    {
        ColorBalanceSet result = new ColorBalanceSet();
        result.CopyFrom( this );
        return result;
    }

    public void CopyFrom( ColorBalanceSet aSource )
    {
        this.items.Clear();
        this.items.Add( ColorBalancePreset.NoPreset );
        // Presets are cloned with Clone2 so the two sets don't share preset objects, and the
        // source's NoPreset entry is skipped by reference because this list already starts with
        // it.
        foreach( ColorBalancePreset preset in aSource.items )
        {
            if( ReferenceEquals( preset, ColorBalancePreset.NoPreset ) )
                continue;
            this.items.Add( preset.Clone2() );
        }
        this.RaisePropertyChanged( "Items" );
    }

    public bool ContainsItem( ColorBalancePreset aPreset )
    {
        return this.items.Contains( aPreset );
    }

    public int IndexOfItem( ColorBalancePreset aPreset )
    {
        return this.items.IndexOf( aPreset );
    }

    public void AddItem( ColorBalancePreset aPreset )
    {
        this.items.Add( aPreset );
        this.RaisePropertyChanged( "Items" );
    }

    public void InsertItem( int aIndex, ColorBalancePreset aPreset )
    {
        this.items.Insert( aIndex, aPreset );
        this.RaisePropertyChanged( "Items" );
    }

    public void RemoveItemAt( int aIndex )
    {
        this.items.RemoveAt( aIndex );
        this.RaisePropertyChanged( "Items" );
    }

    public void RemoveItem( ColorBalancePreset aPreset )
    {
        this.items.Remove( aPreset );
        this.RaisePropertyChanged( "Items" );
    }

    public void Save( XmlSaveFile aFile, XmlElement aElement )
    {
        // Starts at 1 to leave out the placeholder at index 0; for example, a list of NoPreset, A,
        // B writes two elements.
        for( int i = 1; i < this.items.Count; i++ )
        {
            ColorBalancePreset preset = this.items[ i ];
            XmlElement element = aFile.XmlDoc.CreateElement( "ColorBalance" );
            preset.SaveXml( aFile, element );
            aElement.AppendChild( element );
        }
    }

    public bool Load( XmlLoadFile aFile, XmlNode aNode )
    {
        this.items.Clear();
        this.items.Add( ColorBalancePreset.NoPreset );
        foreach( XmlNode node in aNode.ChildNodes )
        {
            if( node.Name != "ColorBalance" )
                continue;
            ColorBalancePreset preset = new ColorBalancePreset();
            // An element that fails to load is skipped and the rest still load; the method returns
            // true either way.
            if( !preset.LoadXml( aFile, node ) )
                continue;
            this.items.Add( preset );
        }
        return true;
    }
}
