/*
 * Declares a class whose only member is a public parameterless constructor.
 */
namespace ElriBex.Common.CommandLine
{
	public class CommandLineOption
	{
		public CommandLineOption()
		{
		}
	}
}
