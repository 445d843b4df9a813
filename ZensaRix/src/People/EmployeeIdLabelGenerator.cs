/*
 * Builds printable ID card pages from employee card view models. Callers read PageCount, then
 * request pages by number from GetPage, which picks a card control by style, applies the stored
 * padding, and passes the card with the fixed scale, rotation and offsets to IdCardTool.GetPage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZensaRix.Printing;

namespace ZensaRix.People
{
	public class EmployeeIdLabelGenerator : IPrintControlGenerator
	{
		public const string IDCardPrinterKey = "IDCardPrinter";
		private readonly Yummy.Employees.EmployeeCardVM[] data;

		double scaleX;
		double scaleY;
		double rotation;
		double offsetX;
		double offsetY;
		Thickness padding;

		IdCardStyle style;

		public int PageCount
		{
			get
			{
				// Only PortraitFold and LandscapeFold give two pages per card; SquareFold gives
				// one.
				if (style == IdCardStyle.PortraitFold || style == IdCardStyle.LandscapeFold)
					return data.Count() * 2;
				else
					return data.Count();
			}
		}

		public EmployeeIdLabelGenerator(IEnumerable<Yummy.Employees.EmployeeCardVM> data, IdCardStyle style,
			double scaleX, double scaleY, Thickness padding, double rotation, double offsetX, double offsetY)
		{
			this.data = data.ToArray();
			this.style = style;

			this.scaleX = scaleX;
			this.scaleY = scaleY;
			this.offsetX = offsetX;
			this.offsetY = offsetY;

			this.rotation = rotation;
			this.padding = padding;
		}

		public UIElement GetPage(int pageNumber)
		{
			// Fold styles map two consecutive pages to one card, so page 5 reads card 2.
			var dataNumber = style == IdCardStyle.PortraitFold || style == IdCardStyle.LandscapeFold ? pageNumber / 2 : pageNumber;
			var currentItem = data[dataNumber];

			UserControl userControl = null;
			// PortraitFold matches no branch, so both of its pages use the square fold control.
			if (this.style == IdCardStyle.SquareFold)
				userControl = new IdCardSquareFold();
			else if (this.style == IdCardStyle.HardPassport)
			{
				userControl = new WorkerPassportCR80();
			}
			else if (this.style == IdCardStyle.HardPortrait)
			{
				userControl = new EmployeeIdCardCR80();
			}
			else if (this.style == IdCardStyle.Landscape)
			{
				userControl = new IdCardLandscape2();
			}
			else if (this.style == IdCardStyle.LandscapeFold && pageNumber % 2 == 1)
			{
				// Odd LandscapeFold pages, such as page 5, get this control, and even pages get
				// IdCardLandscape2.
				userControl = new IdCardLandscape1();
			}
			else if (this.style == IdCardStyle.LandscapeFold && pageNumber % 2 == 0)
			{
				userControl = new IdCardLandscape2();
			}
			else
				userControl = new IdCardSquareFold();

			userControl.Padding = padding;
			return IdCardTool.GetPage(currentItem, userControl, scaleX, scaleY, rotation, offsetX, offsetY, null);
		}

	}
}
