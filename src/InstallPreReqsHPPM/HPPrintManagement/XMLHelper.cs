/*
 * Saves the queue attributes held in FindQAttributes.PrinterDict to PrintQueues.xml and loads them
 * back as a dictionary keyed by Name. Both directions map each public field of QAttributes to an
 * XML attribute of that name, so they agree only while they share that field list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using IXVEVO.Driver.Tools.PrintManagementLib;

namespace IXVEVO.Driver.Tools.PrintQueueAttributes
{
    public class XMLHelper
    {
        private const string strFileName = "PrintQueues.xml";

        /// <summary>
        /// Writes PrinterDict to PrintQueues.xml.
        /// </summary>
        public bool WriteQAttributesToXML()
        {
            try
            {
                // A null field is written as an empty attribute, so it reads back as an empty
                // string rather than null; Save overwrites any existing file.
                new XElement("PrintQueues", FindQAttributes.PrinterDict.Values.Select(queue => new XElement("PrintQueue",
                    typeof(QAttributes).GetFields().Select(field => new XAttribute(field.Name, field.GetValue(queue) ?? ""))))).Save(strFileName);
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("Cannot write " + strFileName, ex, "WriteQAttributesToXML");
                return false;
            }
        }

        /// <summary>
        /// Reads PrintQueues.xml; null when it cannot.
        /// </summary>
        public Dictionary<string, QAttributes> FindQAttributesFromXML()
        {
            try
            {
                // A duplicate or null Name makes ToDictionary throw, and the catch turns that into
                // a null result.
                return XElement.Load(strFileName).Elements("PrintQueue").Select(objElement =>
                {
                    QAttributes objQueue = new QAttributes();
                    foreach (FieldInfo objField in typeof(QAttributes).GetFields())
                    {
                        // A missing attribute casts to null, and each field must accept a string
                        // value.
                        objField.SetValue(objQueue, (string)objElement.Attribute(objField.Name));
                    }
                    return objQueue;
                }).ToDictionary(objQueue => objQueue.Name);
            }
            catch (Exception ex)
            {
                logger.Error("Cannot read " + strFileName, ex, "FindQAttributesFromXML");
                return null;
            }
        }
    }
}
