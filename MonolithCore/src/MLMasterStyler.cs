/*
 * Keeps one shared MLStyle for the application and moves it to and from compressed style files.
 * Styler creates the single instance on first access. Save and Load each have a path overload that
 * does the file work, and a parameterless overload that asks for a path with a file dialog and
 * does nothing if the dialog is cancelled. Load fills the existing CurrentStyle object in place
 * rather than replacing it.
 */
using CGeometrica;
using System;
using MonolithLib;
using CSerializer;
using System.Windows;
using Microsoft.Win32;

namespace MonolithCore
{
    public class MLMasterStyler : VObjectNotifySerializeBase
    {
        private MLStyle currentStyle;
        
        private static MLMasterStyler stylerInstance;
        private MLMasterStyler()
        {
            currentStyle = new MLStyle();
        }

        
        public void Save(string filename)
        {
            CRasterFile f = new CRasterFile();
            // The header group holds a format version and a file type tag ahead of the style data.
            f.BeginGroup("Header", true);
            f.AddToken("Version", 1.0);
            f.AddToken("FileType", "lith style");
            f.EndGroup();
            CRasterFileChunkGroup _parent;

            // The style's fields are written under a group named "Style", the same group name Load
            // reads back.
            CFileSerializableAttr.AutoSerialize(CurrentStyle, _parent = f.Root.AddGroup("Style"));
            

            f.WriteCompressed(filename);

        }

        public void Save()
        {
            SaveFileDialog sf = new SaveFileDialog();
            sf.DefaultExt = ".monostyle";
            sf.Filter = "Monolith style Files(*.monostyle)|*.monostyle";
            
            if (sf.ShowDialog() == true)
            {
                Save(sf.FileName);
            }
        }

        public void Load(string filename)
        {
            CRasterFile f = new CRasterFile();
            double version;
            f.ReadCompressed(filename);
            version = f.Root.GetDataByPath<double>("Header.Version");

            // Deserializes into the current style object itself, so the CurrentStyle setter is not
            // called and no CurrentStyle change notification is raised here.
            CFileSerializableAttr.AutoDeSerialize(CurrentStyle, f.Root.GetGroup("Style"));
        }

        public void Load()
        {
            OpenFileDialog sf = new OpenFileDialog();
            sf.DefaultExt = ".monostyle";
            sf.Filter = "Monolith style Files(*.monostyle)|*.monostyle";

            if (sf.ShowDialog() == true)
            {
                Load(sf.FileName);
            }
        }


        public MLStyle CurrentStyle
        {
            get { return currentStyle; }
            set { currentStyle = value; NotifyPropertyChanged("CurrentStyle"); }
        }

        
        public static MLMasterStyler Styler
        {
            get
            {
                // Created lazily on first access; because the constructor is private, this getter
                // is the only way to obtain an instance.
                if (stylerInstance == null)
                {
                    stylerInstance = new MLMasterStyler();
                }
                return stylerInstance;
            }
        }






    }
}
