/*
 * Runs queued commands on whichever thread calls ProcessCommands and hands their results back to
 * the threads that queued them. InvokeCommand adds a command to a shared static list and polls
 * every 10 ms until WasInvoked is true. ProcessCommands drains the list in first-in, first-out
 * order, invoking each command and then setting its flag.
 */
using System.Collections.Generic;
using System.Threading;

namespace FenbeRa.SystemUtils.Invoker
{
    public class MainThreadInvokerMachine
    {
        delegate object FunctionWrap(InvokationCommand command);
        static List<InvokationCommand> commands = new List<InvokationCommand>();


        static object FunctionWrapper(InvokationCommand command)
        {
            lock (command)
            {
                command.Invoke();
                return command.Result;
            }
        }
                           
        /// <summary>
        /// Blocks with no timeout, so calling it on the thread that runs ProcessCommands would
        /// never return, because that thread cannot drain the queue while it waits here.
        /// </summary>
        public static object InvokeCommand(InvokationCommand cmd)
        {
            lock(commands)
            {
                commands.Add(cmd);
            }

            while (true)
            {
                // function was executed and we need to return
                lock (cmd)
                {
                    if (cmd.WasInvoked)
                    {
                        return cmd.Result;
                    }
                }
                Thread.Sleep(10);
            }
        }

        public static void ProcessCommands()
        {
            lock (commands)
            {
                while (commands.Count != 0)
                {
                    // Commands queued during a drain wait for the list lock and run on the next
                    // call.
                    var command = commands[0];
                    commands.RemoveAt(0);
                
                    command.Invoke();
                    command.WasInvoked = true;
                }
            }
        }
    }
}
