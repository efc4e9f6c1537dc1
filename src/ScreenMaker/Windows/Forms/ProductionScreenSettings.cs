/*
 * Holds fixed layout and storage constants for the production screen, exposed through read-only
 * static properties. These cover the widget and application limits, the allowed column and row
 * range of the widget grid, the pixel size of one grid cell, and the folder and file names used
 * for the setup.
 */
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ScreenMaker.Base;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
	public class ProductionScreenSettings
	{
		private const int _maxNumberOfWidgets	= 25;    // constant, cannot be changed
		private const int _maxNumberOfApps = 30;

		private const int _minColumnNumber	=	1;	// minimum number of columns
		private const int _maxColumnNumber	=  10;	// maximum number of columns
		private const int _minRowNumber		=	1;	// minimum number of rows
		private const int _maxRowNumber		=	4;	// maximum number of rows
		/// <summary>
		/// A cell is 60 by 60 pixels, so 10 columns by 4 rows of cells span 600 by 240 pixels.
		/// </summary>
		private const int _widgetCellWidth	=  60;	// cell width (pixels)
		private const int _widgetCellHeight	=  60;	// cell height (pixels)

		private const string _rootDirectory  = "ProdScr"; // top level subdirectory of WorkFolder
		private const string _setupFileName  = "ProductionSetup.xml";


		/// <summary>
		/// All members are static getters over const fields, so callers read them without creating
		/// an instance.
		/// </summary>
		public static int MaxNumberOfWidgets
		{
			get 
			{
				return _maxNumberOfWidgets;
			}
		}
		public static int MaxNumberOfApps
		{
			get 
			{
				return _maxNumberOfApps;
			}
		}

		public static int MinColumnNumber
		{
			get
			{
				return _minColumnNumber;
			}
		}

		public static int MaxColumnNumber
		{
			get
			{
				return _maxColumnNumber;
			}
		}

		public static int MinRowNumber
		{
			get
			{
				return _minRowNumber;
			}
		}

		public static int MaxRowNumber
		{
			get
			{
				return _maxRowNumber;
			}
		}

		public static int WidgetCellWidth
		{
			get
			{
				return _widgetCellWidth;
			}
		}

		public static int WidgetCellHeight
		{
			get
			{
				return _widgetCellHeight;
			}
		}

		public static string RootDirectory
		{
			get 
			{
				return _rootDirectory;
			}
		}

		public static string SetupFileName
		{
			get 
			{
				return _setupFileName;
			}
		}
	}
}
