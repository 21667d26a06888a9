/*
 * Maps scenes arranged in banks to one-byte scene numbers and back. Each bank takes a block of
 * numbers of a fixed size, the step. The step is chosen from the bank count and from the largest
 * bank or reserved count, whichever is larger. ComputeSceneNumber and ResolveSceneAddress use the
 * same step table and reject layouts that match none of its rows, while CalculateRangeStep falls
 * back to 10 in that case. CountScenesPerBank produces the per-bank counts the other two take,
 * reading scenes in bank order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class SceneAddressing
{
    #region Public Methods

    public static int CalculateRangeStep(int maxScenes, int reserved, int bankCount)
    {
        // Rows are tried in order, so a layout that matches several rows takes the first. For
        // example, a maximum of 15 with 2 banks fits both the 20 row and the 100 row, and gets 20.
        var max = Math.Max(maxScenes, reserved);

        if (max <= 9 && bankCount <= 12)
            return 10;
        if (max >= 10 && max <= 19 && bankCount <= 12)
            return 20;
        if (max >= 10 && max <= 99 && bankCount <= 3)
            return 100;
        // Layouts with 3 banks or fewer are already taken by the 100 row. This row therefore
        // applies only to 4 or 5 banks whose maximum lies between 20 and 49.
        if (max >= 20 && max <= 49 && bankCount <= 5)
            return 50;

        return 10;
    }

    public static int ComputeSceneNumber(List<SceneKey> scenes, int bankCount, int[] scenesPerBank, int bankIndex,
        int sceneIndex, int reserved)
    {
        if (bankCount == 0 || scenes.Count == 0 || scenesPerBank == null || scenesPerBank.Length == 0)
            return -1;

        var max = Math.Max(reserved, scenesPerBank.Max());

        int step;
        if (max <= 9 && bankCount <= 12)
            step = 10;
        else if (max >= 10 && max <= 19 && bankCount <= 12)
            step = 20;
        else if (max >= 10 && max <= 99 && bankCount <= 3)
            step = 100;
        else if (max >= 20 && max <= 49 && bankCount <= 5)
            step = 50;
        else
            return -1;

        // Example: step 20, bankIndex 1 and sceneIndex 4 give 2*20+5 = 45. With zero-based indices
        // the result is always above step.
        return (bankIndex + 1) * step + (sceneIndex + 1);
    }

    public static SceneKey? ResolveSceneAddress(List<SceneKey> scenes, int bankCount, int[] scenesPerBank,
        byte address, int reserved)
    {
        if (address == 0 || bankCount == 0 || scenes.Count == 0 || scenesPerBank == null || scenesPerBank.Length == 0)
            return null;

        if (address <= reserved)
            return null;

        var max = Math.Max(reserved, scenesPerBank.Max());

        int step;
        if (max <= 9 && bankCount <= 12)
            step = 10;
        else if (max >= 10 && max <= 19 && bankCount <= 12)
            step = 20;
        else if (max >= 10 && max <= 99 && bankCount <= 3)
            step = 100;
        else if (max >= 20 && max <= 49 && bankCount <= 5)
            step = 50;
        else
            return null;

        // This inverts the formula: address 45 with step 20 gives bank 44/20-1 = 1 and scene 44%20
        // = 4. Addresses from 1 to step give bank -1 and are rejected below.
        var bank = (address - 1) / step - 1;
        var scene = (address - 1) % step;

        if (bank < 0 || bank >= bankCount)
            return null;
        if (scene < 0 || scene >= scenesPerBank[bank])
            return null;

        // The flat list is indexed by summing the counts of all earlier banks, so the list must be
        // ordered bank by bank to land on the right key.
        var offset = scenesPerBank.Take(bank).Sum();
        return scenes[offset + scene];
    }

    public static int[] CountScenesPerBank(List<SceneKey> scenes, int bankCount)
    {
        if (bankCount == 0 || scenes.Count == 0)
            return new int[0];

        var counts = new int[bankCount];
        var position = 0;
        for (var bank = 0; bank < bankCount; bank++)
        {
            var count = 0;
            // Scenes are consumed in list order. An entry whose bank is lower than the bank being
            // counted is never matched, so it and every entry after it go uncounted.
            while (position < scenes.Count && scenes[position].BankIndex == bank)
            {
                count++;
                position++;
            }

            counts[bank] = count;
        }

        return counts;
    }

    #endregion
}
