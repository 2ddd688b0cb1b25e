/*
 * Plain holder for a chain's table cell: its row, column and row span.
 */
namespace SytaRen
{
	public class ChainTablePosition
	{
		public int Row { get; set; }

		public int Column { get; set; }

		public int RowSpan { get; set; }
	}
}
