/*
 * Converts between LED positions and single pixel codes for banked outputs. Each method picks a
 * stride of 10, 20, 100 or 50 from the longest strip length and the output count, testing the same
 * four rules in the same order. A code is (bank + 1) × stride + (pixel + 1). GetOutputIndex
 * encodes, FindLedAt decodes a code back into the LED list, and CountLedsPerBank supplies the
 * per-bank counts that both of them take.
 */
using System;
using System.Collections.Generic;
using System.Linq;


public static class OutputBankMapper
{
  public static int GetOutputCapacity(int aStripLengths, int aEffectiveStripLength, int aMaxOutputs)
  {
    // The rules are tried in order, so overlaps go to the first match. Length 15 with 3 outputs
    // gives 20, not 100; length 30 gives 100 with 3 outputs, 50 with 4 or 5, and 10 with 6 or
    // more.
    int effectiveLength = Math.Max(aStripLengths, aEffectiveStripLength);

    if (effectiveLength <= 9 && aMaxOutputs <= 12)
      return 10;

    if (effectiveLength >= 10 && effectiveLength <= 19 && aMaxOutputs <= 12)
      return 20;

    if (effectiveLength >= 10 && effectiveLength <= 99 && aMaxOutputs <= 3)
      return 100;

    if (effectiveLength >= 20 && effectiveLength <= 49 && aMaxOutputs <= 5)
      return 50;

    return 10;
  }

  public static int GetOutputIndex(List<SceneAddress> aStrips, int aMaxOutputs, int[] aStripsPerOutput, int aFinalStripIndex, int aEffectiveFinalStripIndex, int aEffectiveStripLength)
  {
    if (aMaxOutputs == 0 || aStrips.Count == 0 || aStripsPerOutput == null || aStripsPerOutput.Length == 0)
      return -1;

    int maxStripLength = aStripsPerOutput.Max();

    int effectiveLength = Math.Max(aEffectiveStripLength, maxStripLength);

    if (effectiveLength <= 9 && aMaxOutputs <= 12)
      return ((aFinalStripIndex + 1) * 10) + (aEffectiveFinalStripIndex + 1);

    // For example, stride 20 with final strip 2 and pixel 4 gives 3 × 20 + 5 = 65.
    if (effectiveLength >= 10 && effectiveLength <= 19 && aMaxOutputs <= 12)
      return ((aFinalStripIndex + 1) * 20) + (aEffectiveFinalStripIndex + 1);

    if (effectiveLength >= 10 && effectiveLength <= 99 && aMaxOutputs <= 3)
      return ((aFinalStripIndex + 1) * 100) + (aEffectiveFinalStripIndex + 1);

    if (effectiveLength >= 20 && effectiveLength <= 49 && aMaxOutputs <= 5)
      return ((aFinalStripIndex + 1) * 50) + (aEffectiveFinalStripIndex + 1);

    // No stride matches, for example with strips of 9 or fewer and more than 12 outputs, so there
    // is no code.
    return -1;
  }

  public static SceneAddress? FindLedAt(List<SceneAddress> aStrips, int aMaxOutputs, int[] aStripsPerOutput, byte aFinalPixelValue, int aEffectiveStripLength)
  {
    if (aFinalPixelValue == 0 || aMaxOutputs == 0 || aStrips.Count == 0 || aStripsPerOutput == null || aStripsPerOutput.Length == 0)
    {
      return null;
    }

    // Codes up to the effective strip length are not read as bank codes and find nothing.
    if (aFinalPixelValue <= aEffectiveStripLength)
      return null;

    int maxStripLength = aStripsPerOutput.Max();
    int effectiveLength = Math.Max(aEffectiveStripLength, maxStripLength);

    if (effectiveLength <= 9 && aMaxOutputs <= 12)
    {
      // Codes below one full stride give a negative strip index and are rejected below; for
      // example, code 5 gives 4 ÷ 10 − 1 = −1.
      int stripIndex = (aFinalPixelValue - 1) / 10 - 1;
      int pixelIndex = (aFinalPixelValue - 1) % 10;

      if (stripIndex < 0 || stripIndex >= aMaxOutputs)
        return null;

      if (pixelIndex < 0 || pixelIndex >= aStripsPerOutput[stripIndex])
        return null;

      // Banks are stored back to back, so the LED sits after all pixels of the earlier banks.
      // Counts 3 and 4 with strip 1 and pixel 2 give index 3 + 2 = 5.
      int offset = aStripsPerOutput.Take(stripIndex).Sum();

      return aStrips[offset + pixelIndex];
    }

    if (effectiveLength >= 10 && effectiveLength <= 19 && aMaxOutputs <= 12)
    {
      // This reverses GetOutputIndex: code 65 gives strip 64 ÷ 20 − 1 = 2 and pixel 64 mod 20 = 4.
      int stripIndex = (aFinalPixelValue - 1) / 20 - 1;
      int pixelIndex = (aFinalPixelValue - 1) % 20;

      if (stripIndex < 0 || stripIndex >= aMaxOutputs)
        return null;

      if (pixelIndex < 0 || pixelIndex >= aStripsPerOutput[stripIndex])
        return null;

      int offset = aStripsPerOutput.Take(stripIndex).Sum();

      return aStrips[offset + pixelIndex];
    }

    if (effectiveLength >= 10 && effectiveLength <= 99 && aMaxOutputs <= 3)
    {
      int stripIndex = (aFinalPixelValue - 1) / 100 - 1;
      int pixelIndex = (aFinalPixelValue - 1) % 100;

      if (stripIndex < 0 || stripIndex >= aMaxOutputs)
        return null;

      if (pixelIndex < 0 || pixelIndex >= aStripsPerOutput[stripIndex])
        return null;

      int offset = aStripsPerOutput.Take(stripIndex).Sum();

      return aStrips[offset + pixelIndex];
    }

    if (effectiveLength >= 20 && effectiveLength <= 49 && aMaxOutputs <= 5)
    {
      int stripIndex = (aFinalPixelValue - 1) / 50 - 1;
      int pixelIndex = (aFinalPixelValue - 1) % 50;

      if (stripIndex < 0 || stripIndex >= aMaxOutputs)
        return null;

      if (pixelIndex < 0 || pixelIndex >= aStripsPerOutput[stripIndex])
        return null;

      int offset = aStripsPerOutput.Take(stripIndex).Sum();

      return aStrips[offset + pixelIndex];
    }

    return null;
  }

  public static int[] CountLedsPerBank(List<SceneAddress> aStrips, int aMaxOutputs)
  {
    if (aMaxOutputs == 0 || aStrips.Count == 0)
      return Array.Empty<int>();

    int[] stripsPerOutput = new int[aMaxOutputs];

    int i = 0;

    for (int stripInd = 0; stripInd < aMaxOutputs; stripInd++)
    {
      int pixelsCountInStrip = 0;

      // Counts the run of consecutive entries for this bank, and a bank absent from the list gets
      // 0. For example, bank indices 0, 0, 2, 2, 2 with three outputs give 2, 0, 3. An entry whose
      // bank is below the current one ends all counting, so the later banks stay 0.
      while (i < aStrips.Count && aStrips[i].BankIndex == stripInd)
      {
        pixelsCountInStrip++;
        i++;
      }

      stripsPerOutput[stripInd] = pixelsCountInStrip;
    }

    return stripsPerOutput;
  }
}
