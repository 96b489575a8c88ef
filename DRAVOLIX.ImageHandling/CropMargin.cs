/*
 * Holds four double margins, one per side; Empty returns a margin with every side set to zero.
 */
namespace DRAVOLIX.ImageHandling
{
	public struct CropMargin
	{
		public double Left { get; set; }
		public double Right { get; set; }
		public double Top { get; set; }
		public double Bottom { get; set; }
		public static CropMargin Empty
		{
			get
			{
				return new CropMargin()
				{
					Bottom = 0.0,
					Left = 0.0,
					Right = 0.0,
					Top = 0.0
				};
			}
		}
	}
}
