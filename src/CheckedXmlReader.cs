/*
 * Validates an XML file against a schema loaded from a path given at construction, using an
 * XmlReader that raises a validation callback on each problem. The constructor builds the schema
 * set and reader settings once, and each Validate call reuses them. The callback records the first
 * schema error as a message context in a shared field, which Validate checks after reading the
 * whole file. Schema or XML exceptions are reported as messages and return false.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin.Messages;
using torneTec.Common.MessageHandler;
using torneTec.HostCoreServer;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	public class CheckedXmlReader
	{
		private readonly System.Xml.Schema.XmlSchemaSet m_SchemaSet;
		private readonly System.Xml.XmlReaderSettings m_Settings;
		/// <summary>
		/// Holds the message context created for the first validation error of the current Validate
		/// call; null means no error has been seen yet.
		/// </summary>
		private System.IDisposable m_ErrorsOccured;

		public CheckedXmlReader(string filePath)
		{
			m_SchemaSet = new System.Xml.Schema.XmlSchemaSet();
			// The schema file is read here, once, rather than on each Validate call.
			m_SchemaSet.Add("urn:torneTec:BusPiggybackConfigurationSchema1", filePath);
			this.m_Settings = new System.Xml.XmlReaderSettings();
			this.m_Settings.Schemas = m_SchemaSet;
			this.m_Settings.ValidationType = System.Xml.ValidationType.Schema;
			// ProcessInlineSchema lets schemas embedded in the validated file take part as well.
			this.m_Settings.ValidationFlags =
				System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema;
			this.m_Settings.ValidationEventHandler +=
				new System.Xml.Schema.ValidationEventHandler(ValidationCallBack);
		}

		public System.Xml.XmlReaderSettings Settings
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get
			{
				return this.m_Settings;
			}
		}

		public bool Validate(string xmlFile)
		{
			try
			{
				using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(xmlFile, Settings))
				{
					// Reset after the reader is created, so an error context left by an earlier
					// call cannot make this call fail.
					m_ErrorsOccured = null;
					// Reading every node to the end is what drives validation; each problem raises
					// ValidationCallBack.
					while (reader.Read())
					{
						// Validate the whole XML file
					}
				}
				// Warnings never set the field, so only error-severity events lead to false.
				if (m_ErrorsOccured == null)
				{
					return true;
				}
				else
				{
					m_ErrorsOccured.Dispose();
					return false;
				}

			}
			catch (System.Xml.Schema.XmlSchemaException ex)
			{
				MessageSender.Submit(new XML_READER_CREATION_FAILED(ex.ToString()));
				return false;
			}
			catch (System.Xml.XmlException ex)
			{
				MessageSender.Submit(new XML_FILE_NOT_VALID(ex.ToString()));
				return false;
			}
		}
		private void ValidationCallBack(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			XmlSeverityType severity = e.Severity;
			// Only the first error is kept; later errors are ignored, so one run produces at most
			// one context.
			if (severity == XmlSeverityType.Error && m_ErrorsOccured == null)
			{
				m_ErrorsOccured = MessageSender.CreateContext(new XML_FILE_NOT_VALID(e.Message));
			}
		}
	}
}
