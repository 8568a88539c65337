// Replacement for AForge.Video.DirectShow's device list: the capture devices are the cameras that DIRECTSHOW_CAMERAS names ("Name=640x480,1280x720;Other=320x240"), none without it. Not AForge's code.
using System;
using System.Collections.Generic;

namespace AForge.Video.DirectShow
{
    public enum FilterCategory
    {
        VideoInputDevice
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString)
        {
            MonikerString = monikerString;
            Name = monikerString.Split('=')[0];
        }

        public string Name { get; private set; }

        public string MonikerString { get; private set; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(FilterCategory category)
        {
            foreach (string camera in (Environment.GetEnvironmentVariable("DIRECTSHOW_CAMERAS") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                Add(new FilterInfo(camera));
        }
    }
}
