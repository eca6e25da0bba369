/*
 * Progress update filter that may rewrite each ref argument and returns bool.
 */
namespace MelnoTec.Common
{ 	
	public delegate bool ProgressStatusFilterDelegate(ref double value, ref string line1, ref string line2, ref bool forced);
}
