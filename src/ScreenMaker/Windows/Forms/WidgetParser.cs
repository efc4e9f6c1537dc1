using System;
using System.Collections.Generic;
using System.Xml;

namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// Builds WidgetInfo entries from a project's widget mapping file.
    /// </summary>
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
            XmlDocument _xmlDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities named in the
            // file.
            _xmlDoc.XmlResolver = null;
            // The argument is a folder, so "proj" reads "proj/WidgetMappings.xml".
            string strFileName = fileName + "/" + "WidgetMappings.xml";
            _xmlDoc.Load(strFileName);

            // Only Widget elements under ProjectSettings/Widgets are read. Each call appends, so
            // loading twice duplicates entries.
            XmlNodeList widgetsList = _xmlDoc.SelectNodes("ProjectSettings/Widgets/Widget");


            WidgetInfo avInfo;
            foreach (XmlNode wigInfoNode in widgetsList)
            {
                avInfo = new WidgetInfo();
                WidgetParser.Read(avInfo, wigInfoNode);
                _widgetInfo.Add(avInfo);
            }
        } 
        #endregion

        #region Private Methods
        private static void Read(WidgetInfo project, XmlNode node)
        {
            List<BindingInfo> _bindingInfo = new List<BindingInfo>();

            // Name, Page, Type and Assembly are required. A missing element makes SelectSingleNode
            // return null, and reading InnerText then throws.
            string widgetName = node.SelectSingleNode("Name").InnerText;
            if (widgetName != null)
            {
                project.WidgetName = widgetName;
            }
            string widgetPage = node.SelectSingleNode("Page").InnerText;
            if (widgetPage != null)
            {
                project.WidgetPage = widgetPage;
            }
            string widgetType = node.SelectSingleNode("Type").InnerText;
            if (widgetType != null)
            {
                project.WidgetType = widgetType;
            }
            string widgetAssemblyName = node.SelectSingleNode("Assembly").InnerText;
            if (widgetAssemblyName != null)
            {
                project.WidgetAssemblyName = widgetAssemblyName;

            }
            XmlNodeList xList = node.SelectNodes("Bindings/Binding");
            if (xList != null)
            {
                foreach (XmlNode _node in xList)
                {
                    int attribs = _node.Attributes.Count;
                    // The name, type and dataName attributes are required; a missing one throws
                    // when its Value is read.
                    string name = _node.Attributes["name"].Value;
                    string type = _node.Attributes["type"].Value;
                    string dataName = _node.Attributes["dataName"].Value;

                    BindingInfo wBinding = new BindingInfo(name, type, dataName);
                    _bindingInfo.Add(wBinding);
                    // Every binding shares one list per widget. A widget with no bindings keeps
                    // WidgetBindInfoCollection null, not an empty list.
                    project.WidgetBindInfoCollection = _bindingInfo;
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
