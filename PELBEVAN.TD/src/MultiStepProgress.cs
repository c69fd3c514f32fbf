/*
 * Tracks progress through a fixed number of sequential steps, each reported from 0 to 100, and
 * combines them into one overall percentage. Setting CurrentStep resets StepProgress, and every
 * StepProgress assignment raises ValueChanged, so listeners see each step change.
 */
using System;

namespace PELBEVAN.TD
{
	public class MultiStepProgress
	{
		public const double InitialValue = 0d;
		public const double CompletionValue = 100d;

		public MultiStepProgress( int totalSteps )
		{
			this.TotalSteps = totalSteps;
		}

		public void Clear()
		{
			this.CurrentStep = 0;
		}

		public int CurrentStep
		{
			get { return this._CurrentStep; }
			set { this._CurrentStep = value; this.StepProgress = 0d; }
		}
		private int _CurrentStep;

		public int TotalSteps { get; set; }

		public double StepProgress
		{
			get { return this._StepProgress; }
			set { this._StepProgress = value; this.ValueChanged( this ); }
		}
		private double _StepProgress;

		public double TotalProgress
		{
			get
			{
				if ( this.CurrentStep < 0 || this.TotalSteps < this.CurrentStep )
				{
					throw new InvalidOperationException();
				}

				if ( this.CurrentStep == 0 )
				{
					return 0d;
				}

				if ( this.StepProgress < 0d )
				{
					return -1d;
				}

				// Completed steps count 100 each. For example, with 5 steps and step 3 at 50,
				// (2*100+50)/5 = 50. The earlier range check guarantees TotalSteps is at least 1
				// here.
				return ( ( this.CurrentStep - 1 ) * CompletionValue + this.StepProgress ) / this.TotalSteps;
			}
		}

		public bool IsIndeterminate
		{
			get { return this.TotalProgress < 0d; }
		}

		/// <summary>
		/// Starts with a no-op handler, so StepProgress can raise the event without a null check.
		/// </summary>
		public event Action<MultiStepProgress> ValueChanged = ( a ) => { };
	}
}
