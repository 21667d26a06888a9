namespace LSS4.Tests.LSS;

// The host as the tests start it: its subsystems started once, its render loop running.
internal static class TestHost
{
    // The host with its subsystems started: by this test where no earlier test started them, else
    // as an earlier test left them.
    internal static ApplicationHost Started()
    {
        var host = ApplicationHost.GetInstance();
        if (host.Context == null)
            host.StartSubsystems();
        return host;
    }

    // The render loop started, once its thread has made its render context.
    internal static void StartRenderLoop(ApplicationHost host)
    {
        host.RenderingMachine.Start();
        while (host.RenderingMachine.Context == null) { }
    }
}
