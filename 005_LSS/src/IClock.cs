/*
 * Reports the current time and moves it forward by a given span.
 */
using System;

public interface IClock
{
    DateTime GetCurrentTime();

    void Advance(TimeSpan time);
}
