global using McpBridge = McpCommands;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using LSS.Commands.Controls;
using LSS.GUI.MainWindow;
using System;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Coordinates MCP functionality
/// </summary>
public static partial class McpCommands
{
    /// <summary>
    /// Registers a component with the MCP system
    /// </summary>
    /// <param name="component">The component to register</param>
    public static void RegisterComponent(object component)
    {
        Console.WriteLine($"!!! MCP: RegisterComponent called with type {component?.GetType().Name} !!!");
        // Null and any other component type are ignored.
        if (component is MainWindow window)
        {
            Console.WriteLine("!!! MCP: Component is MainWindow, calling RegisterMainWindow !!!");
            RegisterBindings(window);
        }
    }

    // Static fields to hold GUI references
    private static BanksUC? BanksView;
    private static BankUC? BankView;
    
    /// <summary>
    /// Finds UI components and updates component references
    /// </summary>
    private static void CaptureSelectedBank()
    {
        if (BanksView == null)
            return;
            
        // Look for TabControl within BanksUC and extract the current BankUC
        var tabControls = BanksView.GetVisualDescendants().OfType<TabControl>().FirstOrDefault();
        if (tabControls != null)
        {
            // Get the selected tab
            var selectedTab = tabControls.ItemContainerGenerator.ContainerFromIndex(tabControls.SelectedIndex) as TabItem;
            
            // Extract the BankUC from the selected tab if available
            if (selectedTab?.Content is BankUC currentBankUc)
            {
                // If no tab is selected or its content is not a BankUC, the previous BankView is
                // kept.
                BankView = currentBankUc;
            }
        }
    }
    
    /// <summary>
    /// Helper to safely convert object to bool
    /// </summary>
    private static bool ParseBoolean(object? value)
    {
        if (value is bool boolValue)
        {
            return boolValue;
        }
        
        // Strings such as "True" or " false " parse, but "1", "yes", null or unparsable text all
        // give false.
        string? str = value?.ToString();
        if (str != null && bool.TryParse(str, out bool result))
        {
            return result;
        }
        
        return false;
    }

    /// <summary>
    /// Helper method to find and configure a command by type and index
    /// </summary>
    private static CommandBase2 CloneCommandTemplate(
        IEnumerable<CommandBase2> supportedCommands, 
        string commandType, 
        int bank, 
        int scene, 
        int show, 
        string action)
    {
        // Find a suitable template command of the specified type
        CommandBase2? commandTemplate = null;
        
        // The loop does not stop at a match, so if several templates fit the type, the last one
        // wins.
        foreach (var template in supportedCommands)
        {
            if (commandType == "show" && template is ShowControl)
            {
                commandTemplate = template;
            }
            else if (commandType == "scene" && template is SceneControl)
            {
                commandTemplate = template;
            }
        }
        
        if (commandTemplate == null)
        {
            throw new Exception($"keyboard command: no '{commandType}' command template in supported commands");
        }
        
        // Clone the template to avoid modifying the original
        CommandBase2 command = commandTemplate.Clone();
        
        // Configure the command based on its type
        if (command is SceneControl sceneControl)
        {
            // A scene command takes only the bank and scene indexes; show and action are ignored.
            sceneControl.SceneIndex = scene;
            sceneControl.BankIndex = bank;
        }
        else if (command is ShowControl showControl)
        {
            showControl.ShowIndex = show;
            // Only "stop" in any letter case stops the show; every other action, including unknown
            // ones, starts it.
            showControl.ControlType = action.ToLower() == "stop" 
                ? ShowControl.Type.Stop
                : ShowControl.Type.Start;
        }
        
        return command;
    }
    
    /// <summary>
    /// Executes an MCP function in the appropriate thread context and returns a result
    /// </summary>
    private static Dictionary<string, object> InvokeOnUiThread(Func<Dictionary<string, object>> function)
    {
        try
        {
            // Blocking on InvokeAsync from the interface thread itself would deadlock, so run the
            // function directly when already on it.
            if (Dispatcher.UIThread.CheckAccess())
            {
                return function();
            }
            
            // Background callers wait here until the interface thread has run the function.
            return Dispatcher.UIThread.InvokeAsync(function).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            // Any exception, including one thrown on the interface thread, comes back as a single
            // "error" entry instead of propagating.
            return new Dictionary<string, object> { { "error", ex.Message } };
        }
    }
}
