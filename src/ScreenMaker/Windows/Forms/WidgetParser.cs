/*
 * Loads widget descriptions from a WidgetMappings.xml file in a given folder into a list of
 * WidgetInfo objects, one per Widget element under ProjectSettings/Widgets. For each widget, Read
 * copies the Name, Page, Type and Assembly child texts. It also turns the name, type and dataName
 * attributes of each Bindings/Binding element into a BindingInfo. The list is never cleared, so
 * repeated CreateFromFile calls keep appending.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    public class WidgetParser : IDisposable
    {
        private List<WidgetInfo> _widgetInfo;

        #region Constructor
        public WidgetParser()
        {
            try
            {
                _widgetInfo = new List<WidgetInfo>();
            }
            catch (Exception )
            {
            }
        }
        #endregion
        public List<WidgetInfo> WidgetInfoCollection
        {
            get
            {
                return _widgetInfo;
            }
        }

        #region Public Methods
        public void CreateFromFile(string  fileName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver means external resources such as DTDs are not fetched while loading.
            xmlDoc.XmlResolver = null;
            // The argument is a folder path, and the file name is appended after a forward slash:
            // "proj" becomes "proj/WidgetMappings.xml".
            string strFileName = fileName + "/" + "WidgetMappings.xml";
            xmlDoc.Load(strFileName);

            // The path is relative to the document node, so the root element must be
            // ProjectSettings; no match gives an empty list and adds no widgets.
            XmlNodeList widgetsList = xmlDoc.SelectNodes("ProjectSettings/Widgets/Widget");


            WidgetInfo widgetInfo;
            foreach (XmlNode widgetNode in widgetsList)
            {
                widgetInfo = new WidgetInfo();
                WidgetParser.Read(widgetInfo, widgetNode);
                _widgetInfo.Add(widgetInfo);
            }
        } 
        #endregion

        #region Private Methods
        private static void Read(WidgetInfo widgetInfo, XmlNode node)
        {
            List<BindingInfo> bindingInfos = new List<BindingInfo>();

            // Name, Page, Type and Assembly must all be present: for a missing element
            // SelectSingleNode returns null, and reading InnerText from it throws
            // NullReferenceException.
            string widgetName = node.SelectSingleNode("Name").InnerText;
            if (widgetName != null)
            {
                widgetInfo.WidgetName = widgetName;
            }
            string widgetPage = node.SelectSingleNode("Page").InnerText;
            if (widgetPage != null)
            {
                widgetInfo.WidgetPage = widgetPage;
            }
            string widgetType = node.SelectSingleNode("Type").InnerText;
            if (widgetType != null)
            {
                widgetInfo.WidgetType = widgetType;
            }
            string widgetAssemblyName = node.SelectSingleNode("Assembly").InnerText;
            if (widgetAssemblyName != null)
            {
                widgetInfo.WidgetAssemblyName = widgetAssemblyName;

            }
            XmlNodeList xList = node.SelectNodes("Bindings/Binding");
            if (xList != null)
            {
                foreach (XmlNode bindingNode in xList)
                {
                    // Each of the three attributes must be present; for a missing one the indexer
                    // returns null and reading Value throws.
                    string name = bindingNode.Attributes["name"].Value;
                    string type = bindingNode.Attributes["type"].Value;
                    string dataName = bindingNode.Attributes["dataName"].Value;

                    BindingInfo wBinding = new BindingInfo(name, type, dataName);
                    bindingInfos.Add(wBinding);
                    // Assigned inside the loop, so a widget with no Binding elements keeps a null
                    // collection rather than an empty list.
                    widgetInfo.WidgetBindInfoCollection = bindingInfos;
                }
            }
        } 
        #endregion

        #region IDisposable Members
        public void Dispose()
        {

        }
        #endregion
    }

    /// <summary>
    /// A plain data holder for one widget entry, filled by WidgetParser.Read; every member starts
    /// as null.
    /// </summary>
    public class WidgetInfo
    {
        #region Private Members
      
        private string _widgetName;
        private string _widgetPage;
        private string _widgetAssemblyName;
        private string _widgetType;
        private List<BindingInfo> _widgetBindInfoCollection;
        #endregion

        #region Public Properties
        public string WidgetName
        {
            get
            {
                return _widgetName;
            }
            set
            {
                _widgetName = value;
            }
        }
        public string WidgetPage
        {
            get
            {
                return _widgetPage;
            }
            set
            {
                _widgetPage = value;
            }
        }
        public string WidgetAssemblyName
        {
            get
            {
                return _widgetAssemblyName;
            }
            set
            {
                _widgetAssemblyName = value;
            }
        }

        public string WidgetType
        {
            get
            {
                return _widgetType;
            }
            set
            {
                _widgetType = value;
            }
        }
        /// <summary>
        /// Null for widgets with no bindings, because the parser sets it only inside its binding
        /// loop.
        /// </summary>
        public List<BindingInfo> WidgetBindInfoCollection
        {
            get
            {
                return _widgetBindInfoCollection;
            }
            set
            {
                _widgetBindInfoCollection = value;
            }
        }
        #endregion
    }
}
