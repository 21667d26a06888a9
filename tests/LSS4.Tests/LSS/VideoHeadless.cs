using System;
using System.Reflection;
using Avalonia;
using Avalonia.Headless;
using Avalonia.ReactiveUI;
using Xunit.Sdk;

[assembly: AvaloniaTestApplication(typeof(LSS4.Tests.LSS.VideoHeadless))]
[assembly: LSS4.Tests.LSS.StopRenderLoopAfterTest]

namespace LSS4.Tests.LSS;

// The Avalonia platform the view tests run their windows on: headless, no display and no theme,
// with ReactiveUI's view activation as AppStartup's builder has it.
public static class VideoHeadless
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Application>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .AfterSetup(_ => SetExecuteImmediately(true));

    // The main window open with the render loop running, as the program's start leaves them.
    internal static global::LSS.GUI.MainWindow.MainWindow OpenMainWindow(ApplicationHost host)
    {
        host.StartSubsystems();
        // The start's StartupTask gives the render state its preview size before the loop runs.
        var rc = host.RenderingMachine.DefaultRC.Clone();
        rc.FirstPixel = rc.LastPixel = MainViewModel.DefaultPreviewSize;
        host.RenderingMachine.DefaultRC = rc;
        return ShowMainWindow(host);
    }

    // On started subsystems: the render loop running and the main window shown on the workspace,
    // with what its opening posted run.
    internal static global::LSS.GUI.MainWindow.MainWindow ShowMainWindow(ApplicationHost host)
    {
        TestHost.StartRenderLoop(host);
        // The UI thread's context, which the window hands to UiDispatcher as the program's does.
        System.Threading.SynchronizationContext.SetSynchronizationContext(new Avalonia.Threading.AvaloniaSynchronizationContext());
        var main = new global::LSS.GUI.MainWindow.MainWindow();
        host.Context.MainWindow = main;
        main.DataContext = host.Context;
        main.Show();
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        return main;
    }

    // The converters the program's App.axaml gives the show timeline's markup (its play buttons).
    internal static void AddTimelineConverters()
    {
        Application.Current!.Resources["BoolOr"] = new global::FenbeRa.GUIUtils.BoolOrConverter();
        Application.Current.Resources["BoolAnd"] = new global::FenbeRa.GUIUtils.BoolAndConverter();
    }

    // Runs the UI thread's jobs until done holds, as the program's UI thread runs what the task and
    // render loops post; fails once 20 seconds are over.
    internal static void RunUntil(Func<bool> done)
    {
        var end = DateTime.UtcNow.AddSeconds(20);
        while (!done())
        {
            Xunit.Assert.True(DateTime.UtcNow < end, "timed out");
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            System.Threading.Thread.Sleep(20);
        }
    }

    // ApplicationHost.ExecuteImmediately is thread-static: true only on the thread that first touched
    // the type, in the program the UI thread, where commands run at once. A plain test may touch it
    // first here, so the headless UI thread is given the program's value when it starts.
    internal static void SetExecuteImmediately(bool value)
    {
        var method = new System.Reflection.Emit.DynamicMethod("", null, new[] { typeof(bool) }, typeof(ApplicationHost), true);
        var il = method.GetILGenerator();
        il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
        il.Emit(System.Reflection.Emit.OpCodes.Stsfld, typeof(ApplicationHost).GetField(nameof(ApplicationHost.ExecuteImmediately))!);
        il.Emit(System.Reflection.Emit.OpCodes.Ret);
        ((Action<bool>)method.CreateDelegate(typeof(Action<bool>)))(value);
    }
}

// A loop a test left running (render, control, task) or a job its windows posted would work on the
// next test's half-built workspace: each test ends with the host's loops stopped and its jobs run.
[AttributeUsage(AttributeTargets.Assembly)]
public sealed class StopRenderLoopAfterTestAttribute : BeforeAfterTestAttribute
{
    public override void After(MethodInfo methodUnderTest)
    {
        var host = ApplicationHost.GetInstance();
        foreach (PeriodicLoop loop in new PeriodicLoop[] { host.RenderingMachine, host.ControlMachine, host.TaskMachine })
            if (loop?.Thread.IsAlive == true)
                loop.Stop();
        // What the test's windows posted to the UI thread runs now, not in the next test's workspace.
        // (A few rounds: the windows' async starts post again once what they await has ended.)
        for (int round = 0; round < 5 && Application.Current != null; round++)
        {
            System.Threading.Thread.Sleep(20);
            Avalonia.Threading.Dispatcher.UIThread.Invoke(() => Avalonia.Threading.Dispatcher.UIThread.RunJobs());
        }
    }
}
