/*
 * A MultiStepProgress fixed at five steps, each worth 20 overall percent.
 */
namespace PELBEVAN.TD
{
	public class TdUpdateProgress : MultiStepProgress
	{
		private const int UpdateSteps = 5;

		public TdUpdateProgress() : base( UpdateSteps )
		{
		}
	}
}
