/*
 * Runs command-line commands against one shared context of type T. Every ICLCommand<T> type found
 * by InheritedFinder is instantiated, and common parameters are parsed into the context. Then each
 * command runs for its parameter names that are present in the arguments. The context object is
 * created once per executor and persists across calls, so values set by one call remain for the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FenbeRa.Strings;

namespace FenbeRa.SystemUtils.CommandLine
{
    public class CLCommandsExecutor<T> where T : new()
    {
        public CLCommandsExecutor()
        {
        }


        public bool SomeCommandExecuted => someCommandExecuted;
        bool someCommandExecuted;

        void SetSomeCommandExecuted(bool b)
        {
            someCommandExecuted = b;
        }

        public T ClContext => _em;
        T _em = new T();

        public bool HandleCLCommands(string clArgs, Assembly assembly = null)
        {
            return HandleCLCommands(CommandLineArguments.SplitCommandLine(clArgs), assembly);
        }

        public bool HandleCLCommands(string[] args, Assembly assembly = null)
        {
            // 0. Reset som command was executed flag
            SetSomeCommandExecuted(false);

            // 1. Construct command line command objects
            var clCommandObjects = ConstructAvailableCommands(assembly);

            // 2. Parse and set common command line params
            var cla = new CommandLineArguments(args);
            // Parsing comes before running so that commands see the common parameters already set
            // on the context.
            CommandLineParamParser.Parse(cla, _em);

            // 3. Run individual commands
            foreach (var clCommandObject in clCommandObjects)
            foreach (var clParam in clCommandObject.CommandLineParam)
                if (cla.Exists(clParam))
                {
                    EZLogger.Info("Handling command " + clParam);
                    // A command whose CommandLineParam lists several present names runs once per
                    // name, receiving that name and its value.
                    clCommandObject.Run(_em, clParam, cla[clParam]);
                    SetSomeCommandExecuted(true);
                }


            // Returns true in every case; SomeCommandExecuted tells whether any command ran.
            return true;
        }

        public static List<ICLCommand<T>> ConstructAvailableCommands(Assembly assembly = null)
        {
            var clCommandTypes = InheritedFinder.FindInheritedFromInterface(typeof(ICLCommand<T>),assembly);

            var clCommandObjects = new List<ICLCommand<T>>();
            foreach (var commandType in clCommandTypes)
                clCommandObjects.Add((ICLCommand<T>) Activator.CreateInstance(commandType));

            return clCommandObjects;
        }
    }

    public class CLParam : Attribute
    {


        public CLParam()
        {
        }

        public string Names
        {
            get => names;
            set => names = value;
        }

        public char Splitter
        {
            get => splitter;
            set => splitter = value;
        }

        private string names;
        private char splitter = ';';
    }
}
