/*
 * A counter that rises from its start value to duration and stays there. Tick adds to it, Reset
 * returns it to 0, and GetElapsed is true once it reaches duration.
 */
using System;

namespace battle.EntityEngine
{
    public class Timer
    {        
        public int value;
        public int duration;
        
        public Timer(int duration)
        {
            this.duration = duration;
            value = 0;            
        }

        public Timer(int duration, int value)
        {
            this.duration = duration;
            this.value = value;
        }

        public bool GetStarted()
        {
            return 0 == value;
        }

        public bool GetElapsed()
        {
            return value >= duration;
        }

        public void Tick()
        {
            // Caps at duration: with duration 3 and value 2, Tick() or Tick(5) both leave 3.
            value = Math.Min(value + 1, duration);
        }

        public void Tick(int delta)
        {
            value = Math.Min(value + delta, duration);
        }
        
        public void Reset()
        {
            value = 0;
        }
    }
}
