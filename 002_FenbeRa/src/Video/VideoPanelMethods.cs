// The commands of other versions name the video thread's player registry by these names.
global using VideoContext = FenbeRa.Video.VideoPanelMethods;
global using VideoAPI = FenbeRa.Video.VideoPanelMethods;

using System.Collections.Generic;

namespace FenbeRa.Video;

/// <summary>
/// The open videos of the video thread, by ID. Only the video thread uses it: commands add, find
/// and close players, and each loop pass updates every player.
/// </summary>
public class VideoPanelMethods
{
    private readonly Dictionary<uint, VideoPlayer> _players = new Dictionary<uint, VideoPlayer>();
    private uint _lastID;

    /// <summary>
    /// Registers the player under a new ID (starting at 1) and returns the ID.
    /// </summary>
    public uint AddNewVideoObject(VideoPlayer player)
    {
        _lastID++;
        _players[_lastID] = player;
        return _lastID;
    }

    public bool GetVideoPlayer(uint videoID, out VideoPlayer player)
    {
        return _players.TryGetValue(videoID, out player);
    }

    /// <summary>
    /// Closes the video's file and forgets it; an unknown ID does nothing.
    /// </summary>
    public void CloseDevice(uint videoID)
    {
        if (_players.Remove(videoID, out var player))
        {
            player.Close();
        }
    }

    public void ExecuteAsyncCommands()
    {
        foreach (var player in _players.Values)
        {
            player.Update();
        }
    }

    /// <summary>
    /// Closes every video when the thread ends.
    /// </summary>
    public void FinalizeExecutions()
    {
        foreach (var player in _players.Values)
        {
            player.Close();
        }
        _players.Clear();
    }
}
