/*
 * Wraps an external program launch as an undoable-style control command: it holds a program path
 * and an argument string, exposes them to the UI with change notifications, and saves or loads
 * them as two XML child elements. Execute starts the program without the shell and reads its
 * redirected output and error lines asynchronously, discarding them. It returns without waiting
 * for the program to exit.
 */
using System.Diagnostics;
using System.Xml;

using LSS.GUI;

using FenbeRa.Xml;

using ReactiveUI;

namespace LSS.Commands.Controls;

public sealed class ExecuteProgram : IEditCommand
{
	// Public properties
	public ExecuteProgram() { }

	/// <summary>
	/// Assigns the fields directly, so no change notifications are raised while the command is
	/// being built.
	/// </summary>
	public ExecuteProgram(string programPath, string arguments)
	{
		this.programPath = programPath;
		this.arguments = arguments;
	}

	public override string TypeName => "ExecuteProgram";
	public override string DisplayName => "Execute Program";
	public override ActionKind ActionType => ActionKind.Control;

	public string ProgramPath
	{
		get => programPath;
		set
		{
			// Returning on an equal value keeps bindings from being notified when nothing changed.
			if (programPath == value) return;
			programPath = value;
			this.RaisePropertyChanged("ProgramPath");
			// ProgramPathReadonly returns the same field, so it must be notified together with
			// ProgramPath.
			this.RaisePropertyChanged("ProgramPathReadonly");
		}
	}

	public string Arguments
	{
		get => arguments;
		set
		{
			if (arguments == value) return;
			arguments = value;
			this.RaisePropertyChanged("Arguments");
			// ArgumentsReadonly mirrors the same field and needs its own notification.
			this.RaisePropertyChanged("ArgumentsReadonly");
		}
	}

	public string ProgramPathReadonly => programPath;
	public string ArgumentsReadonly => arguments;

	string programPath;
	string arguments;

	public override void Clear()
	{
		base.Clear();
		programPath = "";
		arguments = "";
	}

	public override void Copy(IEditCommand src)
	{
		base.Copy(src);

		// src must be an ExecuteProgram; any other type makes the as cast yield null and the next
		// field read throw.
		ExecuteProgram cmd = src as ExecuteProgram;
		programPath = cmd.programPath;
		arguments = cmd.arguments;
	}

	public override IEditCommand Clone()
	{
		ExecuteProgram cmd = new ExecuteProgram();
		cmd.Copy(this);
		return cmd;
	}

	public override void Execute(ActionContext ctx)
	{
		// Output and error are redirected, which requires UseShellExecute to be false.
		ProcessStartInfo psi = new ProcessStartInfo
		{
			FileName = programPath,
			Arguments = arguments,
			UseShellExecute = false,
			RedirectStandardOutput = true,
			RedirectStandardError = true
		};

		using (Process proc = new Process())
		{
			proc.StartInfo = psi;

			// Any exception from starting or reading is swallowed, so a bad path leaves Execute
			// returning normally.
			try
			{
				proc.Start();
                // Each received line is read and thrown away; the asynchronous reads keep the
                // redirected streams drained.
                proc.OutputDataReceived += static (_, args) => _ = args.Data;
                proc.ErrorDataReceived += static (_, args) => _ = args.Data;

				proc.BeginOutputReadLine();
				proc.BeginErrorReadLine();
			}
			catch
			{
			}
		}
	}

	public override bool TestOption(int i, string value_)
	{
		// Index 0 sets the path and 1 the arguments through the properties, so notifications fire;
		// any other index returns false.
		switch (i)
		{
			case 0:
				ProgramPath = value_;
				return true;

			case 1:
				Arguments = value_;
				return true;
		}
		return false;
	}

	public override string GetLabel(int i)
	{
		// Same index mapping as TestOption; unknown indexes give an empty label.
		switch (i)
		{
			case 0:
				return programPath;

			case 1:
				return arguments;
		}
		return "";
	}

	public override void Save(XmlSaveFile file, XmlElement parent)
	{
		XmlUtils.AppendElement(file.XmlDoc, parent, "ProgramPath", programPath.ToString()!);
		XmlUtils.AppendElement(file.XmlDoc, parent, "Arguments", arguments.ToString()!);
	}

	public override bool Load(XmlLoadFile file, XmlNode parent)
	{
		// Counts successful loads across all child nodes; one ProgramPath and one Arguments child
		// give 2 and true, while a missing element gives 1 and false.
		int result = 0;
		foreach (XmlNode n in parent.ChildNodes)
		{
			if (XmlUtils.TryToLoadString(n, "ProgramPath", ref programPath)) result++;
			if (XmlUtils.TryToLoadString(n, "Arguments", ref arguments)) result++;
		}
		return result == 2;
	}
}
