/*
 * Wraps a single checked-in property value given to its constructor.
 */
namespace ElriBex.Proself.ProselfDisk.Common
{
	/// <summary>
	/// DAVのchecked-inプロパティの内容
	/// </summary>
	public class VersionSet
	{
		private string checkedIn;

		public VersionSet(string checkedIn)
		{
			this.checkedIn = checkedIn;
		}
	}
}
