/*
 * Turns text such as "1 2x3 3x(4 5)" into a flat list of ints, here 1 3 3 4 5 4 5 4 5. TryParse
 * resets the results and calls ParseGroup once over the whole text. ParseGroup calls itself for
 * each '(' and hands back through end the position just past the matching ')'. Every parse error
 * is thrown as an exception, which TryParse catches and stores as the error message.
 */
using System;
using System.Collections.Generic;

#nullable disable
/// <summary>
/// Parses patterns of numbers with repeats, such as "1 2x3 3x(4 5)".
/// </summary>
internal sealed class RepeatPatternParser
{
  private string errorMessage;
  private List<int> values;

  /// <summary>Gets the message of the last parse error.</summary>
  public string GetErrorMessage() => this.errorMessage;

  private void SetErrorMessage(string message) => this.errorMessage = message;

  /// <summary>Gets the values of the last parse.</summary>
  public List<int> GetValues() => this.values;

  private void SetValues(List<int> newValues) => this.values = newValues;

  /// <summary>
  /// Parses the given text; returns false if it is empty or invalid.
  /// </summary>
  public bool TryParse(string text)
  {
    // The values are reset before the empty check, so empty input gives an empty list, and the
    // error message from the last parse stays as it was.
    this.SetValues(new List<int>());
    if (string.IsNullOrEmpty(text))
      return false;
    this.SetErrorMessage("");
    try
    {
      int start = 0;
      int end = text.Length;
      this.SetValues(this.ParseGroup(text, ref start, ref end));
    }
    catch (Exception ex)
    {
      this.SetErrorMessage(ex.Message);
      return false;
    }
    return true;
  }

  private List<int> ParseGroup(string text, ref int start, ref int end)
  {
    if (start >= end)
      return new List<int>();
    int position = start;
    int repeat = 1;
    List<int> result = new List<int>();
    while (position < text.Length)
    {
      if (char.IsDigit(text[position]))
      {
        string number = text[position++].ToString();
        while (position < text.Length && char.IsDigit(text[position]))
          number += text[position++].ToString();
        // int.Parse throws on a number that is too large, and TryParse catches this like any other
        // error and returns false.
        int value = int.Parse(number);
        // A number followed by a space, a ')' or the end of the text is added repeat times. For
        // "2x3 ", 3 is added twice and then repeat goes back to 1.
        if (position >= text.Length || text[position] == ' ' || text[position] == ')')
        {
          for (int i = 0; i < repeat; i++)
            result.Add(value);
          repeat = 1;
          if (position >= text.Length)
          {
            end = text.Length;
            return result;
          }
          if (text[position] == ')')
          {
            end = position + 1;
            return result;
          }
          position++;
        }
        else if (text[position] == 'x' || text[position] == 'X')
        {
          repeat = value;
          position++;
        }
        else
        {
          throw new Exception("Invalid character at " + position.ToString());
        }
      }
      else if (text[position] == ' ')
      {
        position++;
      }
      else if (text[position] == ')')
      {
        end = position + 1;
        return result;
      }
      else if (text[position] == '(')
      {
        // The inner call starts just after '(' and sets innerEnd to the index just past its ')',
        // so parsing here goes on from that point.
        int innerStart = position + 1;
        int innerEnd = text.Length;
        List<int> inner = this.ParseGroup(text, ref innerStart, ref innerEnd);
        position = innerEnd;
        // An empty group such as "()" is an error, even when the repeat count is 1.
        if (inner != null && inner.Count > 0)
        {
          for (int i = 0; i < repeat; i++)
          {
            for (int j = 0; j < inner.Count; j++)
              result.Add(inner[j]);
          }
          repeat = 1;
        }
        else
        {
          throw new Exception("Error parsing at " + position.ToString());
        }
      }
      else
      {
        throw new Exception("Error parsing at " + position.ToString());
      }
    }
    // The loop only reaches this point when the text runs out while inside a group, so an unclosed
    // '(' reads on to the end of the text.
    end = position;
    return result;
  }
}
