/*
 * Chains Add calls into a running value: value*33 + input, wrapping on overflow.
 */
namespace ObriNo.Core.Model
{
	public class Hash
	{
		private int _val;

		public int Val => _val;

		public Hash Add(int val)
		{
			unchecked
			{
				_val = _val*33 + val;
			}
			return this;
		}
	}
}
