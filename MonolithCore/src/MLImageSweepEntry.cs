/*
 * Represents one image of a sweep: setting FileName loads the bitmap into Image at once, and Z is
 * a notified value. Both are marked for serialization.
 */
using MonolithLib;
using CSerializer;

namespace MonolithCore
{
    public class MLImageSweepEntry : VObjectNotifySerializeBase
    {
        #region members

        MLImage2D image = new MLImage2D();
        public MLImage2D Image { get { return image; } }

        string fileName = "";
        double z=0.0;

        #endregion

        #region resource gather

        public void GatherResources(string rootfolder, string folder)
        {
            // Writes the field directly, so the image is not reloaded and no change is announced.
            fileName = VoxelObject.GatherFile(rootfolder, folder, fileName);
        }

        #endregion

        #region manage filename and z

        [CFileSerializableAttr]
        public string FileName
        {
            get { return fileName; }
            set { 
                fileName = value;
                image.FromBitmap(fileName);
                NotifyPropertyChanged("FileName"); 
            }
        }
        [CFileSerializableAttr]
        public double Z
        {
            get { return z; }
            set { 
                z = value;
                NotifyPropertyChanged("Z"); 
            }
        }


        #endregion
    }
}
