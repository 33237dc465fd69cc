/*
 * Produces random numbers: the abstract base turns a subclass's unit double into a float within a
 * range, and the default subclass draws that double from System.Random.
 */
using System;

namespace Raltero.Utils
{
    public interface IRandomNumberGenerator
    {
        double GetRandomValue();

        float GetRandomValue(float min, float max);
    }

    public abstract class BaseRandomNumberGenerator : IRandomNumberGenerator
    {
        protected BaseRandomNumberGenerator()
        {
        }

        public abstract double GetRandomValue();

        public float GetRandomValue(float min, float max)
        {
            // Scales the unit value to the span and shifts it by min, so min 2, max 6 and a draw
            // of 0.5 give 4*0.5+2 = 6.
            return (float) ((max - min) * this.GetRandomValue ()) + min;
        }
    }

    public class DefaultRandomNumberGenerator : BaseRandomNumberGenerator
    {
        private Random random;

        public DefaultRandomNumberGenerator()
        {
            random = new Random();
        }

        public override double GetRandomValue()
        {
            return random.NextDouble();
        }
    }
}
