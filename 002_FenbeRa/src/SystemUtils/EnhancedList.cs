using System.Collections.Generic;

namespace FenbeRa.SystemUtils;
public class EnhancedList<T> : List<T>
{
    public T LastItem
    {
        // Throws ArgumentOutOfRangeException when the list is empty.
        get { return this[Count - 1]; }
        set { this[Count - 1] = value; }
    }//get and set LAst item of list
    public int LastItemIndex
    {
        get { return Count - 1; }
    }//last item index


    //GetItemFromEnd: Function to return item in reverse.  I.e. an index value of 0 is actually
    //				  the last item in the list.  I needed it because the suppied index Property 
    //				  would automatically get me the last item in the list when index=0 has 
    //				  been supplied (which appears to be the default value for any index upon
    //				  creation). And that boggs me down by aborting the application.

    public T ItemFromEnd(int index)
    {
        // Index 0 is the last item and 1 the one before it; an index of Count or more throws.
        return this[Count - 1 - index];
    }//ItemFromEnd

    public void RemoveFromStart(int count = 1)
    {
        // Each RemoveAt(0) shifts the whole list, so removing n items costs O(n·Count); removing
        // more than Count throws.
        for (int i = 0; i < count; i++)
            RemoveAt(0);
    }// RemoveFromStart

    public void RemoveFromEnd(int count = 1)
    {
        for (int i = 0; i < count; i++)
            RemoveAt(Count - 1);
    }// RemoveFromEnd

}//EnhancedList
