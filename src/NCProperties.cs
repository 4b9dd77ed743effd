/*
 * Holds alarm and display settings as public fields with a parameterless constructor, the shape
 * XmlSerializer can read and write.
 */
using System;
using System.Xml.Serialization;

namespace RalsaLio
{
	public class NCProperties
	{
		public bool alarmOn;
		public DateTime alarmTime;
		public bool fullscreen;
		public bool showDate;
		public bool showAlarm;
		public string wavFile;
		public string path2wav;
		public byte alarmMode;
		public byte alarmVolume;
		public NCProperties(){}
	}//NCProperties
}//namespace
