/*
 * Empty class: only a parameterless constructor, no members or state.
 */
namespace RebarDotNet
{
	public class BandDesigner 
	{
		public BandDesigner() {
		}
	}
}
