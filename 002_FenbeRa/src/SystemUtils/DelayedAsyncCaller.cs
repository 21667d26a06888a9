using System;

namespace FenbeRa.SystemUtils;
public class DelayedAsyncCaller
{
    // | Description
    // |   Class allow to make asynchrou call of function with one parameter
    // |   if we want make call, we prepare call and data (might be empty), we dont call it, we wait until it is called
    // |   if it is called, we ignore it if functions are still being called, if no call is pending, Call is done, flag is set to mark thaat function is in call
    // |   if function is called, we wait until it ends
    // |   we allow to call other function by += operator
    // |   if thre is an exception during call, it is consumed
    // |
    // |   Practically, we call refresh in ntwTree with some parameter, wait until refresh ends
    // |   meanwhile any other parameter are ignored, but last added is remembered, once refresh ends, its called
    // |


    public delegate void DParamFunc(object param);                  // function with one parameter
    /// <summary>
    /// A multicast delegate; AddFunc appends to it with +=.
    /// </summary>
    public DParamFunc functionsToCall;

    public DelayedAsyncCaller()
    {
    }

    IAsyncResult _iasyncToWaitAnswerFrom = null;                    // call to async function, != means call was delivered and we are waiting on response
    bool _callRequestPending = false;                       // call to async function is pending
    object _dataToSendWithACall;                                    // data for call


    // Whether the function is callede now
    public bool IsInCall => _iasyncToWaitAnswerFrom != null;

    // Calls function, passing param, but its delayed until assure call is made
    public void Call(object param = null)
    {
        if (functionsToCall == null)                                 // no function to call? get out
            return;

        // Repeated calls before AssureCall overwrite the data, so only the last parameter is
        // delivered.
        _callRequestPending = true;                                 // we have call, its pending
        _dataToSendWithACall = param;                                // data to pass into call
    }

    /// <summary>
    /// Must be called repeatedly, for example from a timer; only then does a pending Call start,
    /// and only once the previous call has finished.
    /// </summary>
    public void AssureCall()
    {
        if (_callRequestPending == false)                               // no call pending?
            return;

        if (_iasyncToWaitAnswerFrom != null)                            // we are still waiting for response from previous call?
            return;                                                     // get out

        _callRequestPending = false;                                    // we can make call, so there is no call pending

        // Delegate BeginInvoke throws PlatformNotSupportedException on .NET Core and later.
        _iasyncToWaitAnswerFrom = functionsToCall.BeginInvoke(_dataToSendWithACall, new AsyncCallback(AsyncCallback), this);        // do call, its async and will return immedialy, use async callback
    }


    public void AddFunc(DParamFunc func)
    {
        functionsToCall += func;
    }


    private static void AsyncCallback(IAsyncResult ar)
    {
        DelayedAsyncCaller ctx = (DelayedAsyncCaller)ar.AsyncState;
        try
        {
            ctx.functionsToCall.EndInvoke(ar);
        }
        catch (ArgumentNullException) //exceptions in async called thread are consumed and invisible
        {
        }

        // Clearing this lets the next AssureCall start a pending call.
        ctx._iasyncToWaitAnswerFrom = null;
    }
}
