/*
 * Abstract base for prime generators: subclasses supply GenerateNewPrime, while virtual defaults
 * give medium confidence, a Rabin-Miller test and a trial-division bound of 4000.
 */
using System;

namespace Mono.Math.Prime.Generator
{
	/// <summary>
	/// Base class for all prime generators. 
	/// </summary>
	public abstract class PrimeGeneratorBase
	{
		#region Abstract Methods

		public abstract BigInteger GenerateNewPrime (int bits);

		#endregion

		#region Virtual Properties

		public virtual ConfidenceFactor Confidence 
		{
			get { return ConfidenceFactor.Medium; }
		}

		public virtual PrimalityTest PrimalityTest
		{
			get { return new PrimalityTest (PrimalityTests.RabinMillerTest); }
		}

		public virtual int TrialDivisionBounds 
		{ 
			get { return 4000; }
		}

		#endregion

		/// <summary>
		/// Uses the PrimalityTest and Confidence properties, so a subclass that overrides either
		/// changes this check too.
		/// </summary>
		protected bool PostTrialDivisionTests (BigInteger bi)
		{
			return PrimalityTest (bi, Confidence);
		}
	}
}
