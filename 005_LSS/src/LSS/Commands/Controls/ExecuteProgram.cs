/*
 * Control action that launches an external program from a stored path and argument string.
 * ProgramPath and Arguments raise change notifications for themselves and for their read-only
 * mirrors. TrySetValue and GetValue expose the same two values by slot, 0 for the path and 1 for
 * the arguments. Save writes both as child elements, and Load reads them back and reports success
 * only when it counts two matches. Execute starts the process directly, with standard output and
 * error redirected and read asynchronously.
 */
using System.Diagnostics;
using FenbeRa.Xml;
using ReactiveUI;
using Process = System.Diagnostics.Process;

namespace LSS.Commands.Controls {
    [ByteMarker(1)]
    [ByteTag(0)]
    public sealed class ExecuteProgram : EditAction {
        private string myProgramPath;
        private string myArguments;

        public override string TypeName => "ExecuteProgram";
        public override string DisplayName => "Execute Program";

        public override ActionKind ActionType => ActionKind.Control;

        /// <summary>
        /// Unchanged values raise no notification. A real change also notifies ProgramPathReadonly,
        /// because that property returns the same field.
        /// </summary>
        public string ProgramPath {
            get => myProgramPath;
            set {
                if (myProgramPath == value) {
                    return;
                }

                myProgramPath = value;
                this.RaisePropertyChanged(nameof(ProgramPath));
                this.RaisePropertyChanged(nameof(ProgramPathReadonly));
            }
        }

        public string Arguments {
            get => myArguments;
            set {
                if (myArguments == value) {
                    return;
                }

                myArguments = value;
                this.RaisePropertyChanged(nameof(Arguments));
                this.RaisePropertyChanged(nameof(ArgumentsReadonly));
            }
        }

        /// <summary>
        /// Read-only views of the same fields; they hold no state of their own.
        /// </summary>
        public string ProgramPathReadonly => myProgramPath;
        public string ArgumentsReadonly => myArguments;

        /// <summary>
        /// Leaves both fields as empty strings, not null, so GetValue and Save see an empty value
        /// after a reset.
        /// </summary>
        public override void Clear() {
            base.Clear();
            myProgramPath = "";
            myArguments = "";
        }

        public override void Copy(EditAction action) {
            base.Copy(action);
            // The action must be an ExecuteProgram: the as cast gives null for any other type, and
            // the field reads below would then throw.
            ExecuteProgram toCopy = action as ExecuteProgram;

            myProgramPath = toCopy.myProgramPath;
            myArguments = toCopy.myArguments;
        }

        public override EditAction Clone() {
            ExecuteProgram clone = new ExecuteProgram();
            clone.Copy(this);
            return clone;
        }

        public override void Execute(MainViewModel app) {
            // UseShellExecute must be false for standard output and error to be redirected,
            // because redirection needs the process started directly rather than through the
            // operating system shell.
            ProcessStartInfo startInfo = new ProcessStartInfo {
                FileName = myProgramPath,
                Arguments = myArguments,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using Process process = new Process();
            // Any exception while starting the process or attaching the readers, such as a missing
            // program file, ends the method without further action.
            try {
                process.StartInfo = startInfo;

                // Start the process
                process.Start();

                // Subscribe to output and error events
                process.OutputDataReceived += (sender, e) => {
                    var data = e.Data;
                };

                process.ErrorDataReceived += (sender, e) => {
                    var data = e.Data;
                };

                // Begin asynchronous reading of output and error streams
                process.BeginOutputReadLine();
                // These calls start line-by-line asynchronous reads that raise the handlers above.
                // They are valid only after Start and only when the matching stream is redirected.
                process.BeginErrorReadLine();
            }
            catch {
                // Handle any exceptions, e.g., if the program fails to start
                return;
            }
        }

        /// <summary>
        /// Index 0 maps to ProgramPath and 1 to Arguments. Both go through the setters, so change
        /// notifications fire. Any other index returns false and changes nothing.
        /// </summary>
        public override bool TrySetValue(int cmdIndex, string value) {
            switch (cmdIndex) {
                case 0:
                    ProgramPath = value;
                    return true;
                case 1:
                    Arguments = value;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unknown indexes return an empty string instead of failing.
        /// </summary>
        public override string GetValue(int cmdIndex) {
            switch (cmdIndex) {
                case 0: return myProgramPath;
                case 1: return myArguments;
            }

            return "";
        }

        public override void Save(XmlSaveFile xml, System.Xml.XmlElement cmdElem) {
            XmlUtils.AppendElement(xml.XmlDoc, cmdElem, "ProgramPath", myProgramPath.ToString());
            XmlUtils.AppendElement(xml.XmlDoc, cmdElem, "Arguments", myArguments.ToString());
        }

        /// <summary>
        /// Counts child elements whose names match, and returns true only for a count of exactly 2.
        /// Both names once gives 2 and one missing gives 1. A repeated element also adds to the
        /// count, so two ProgramPath nodes and no Arguments node also give 2.
        /// </summary>
        public override bool Load(XmlLoadFile xml, System.Xml.XmlNode cmdElem) {
            int loaded = 0;
            foreach (System.Xml.XmlNode node in cmdElem.ChildNodes) {
                if (XmlUtils.TryToLoadString(node, "ProgramPath", ref myProgramPath)) {
                    loaded++;
                    // Skips the Arguments check once a node has matched ProgramPath, so each node
                    // counts at most once.
                    continue;
                }

                if (XmlUtils.TryToLoadString(node, "Arguments", ref myArguments)) {
                    loaded++;
                }
            }

            return loaded == 2;
        }
    }
}
