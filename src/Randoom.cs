/*
 * Wraps a seeded System.Random, so two instances built with the same seed yield the same sequence.
 * Every public draw first pulls one extra value below 10000 into debugNext, then returns the
 * requested value.
 */
using System;

public class Randoom
{
   private System.Random _random;
   private int _seed;
   private int _next;

   public Randoom(int seed)
   {
       _seed = seed;
       _random = new System.Random(_seed);
   }
       
   /// <summary>
   /// Last value stored by _DebugNext, in the range 0 to 9999.
   /// </summary>
   public int debugNext { get { return _next; } }

   public int Next(string context)
   {
       _DebugNext();
       int result = _random.Next();
       return(result);
   }

   public int Next(int maxValue, string context)
   {
       _DebugNext();
       int result = _random.Next(maxValue);
       return (result);
   }

   public int Next(int minValue, int maxValue, string context)
   {
       _DebugNext();
       int result = _random.Next(minValue, maxValue);
       return (result);
   }

   public float NextUnit(string context)
   {
       _DebugNext();
       double result = _random.NextDouble();
       return((float)result);
   }

   public double NextDouble(string context)
   {
       _DebugNext();
       double result = _random.NextDouble();
       return(result);
   }

   public JaldaFen.Fixed NextFixed(string context)
   {
       _DebugNext();
       double result = _random.NextDouble();
       return((JaldaFen.Fixed)result);
   }

   void _DebugNext()
   {
       // Consumes a draw itself, so each public call advances the inner generator by two draws.
       _next = _random.Next(10000);
   }
}
