using System;
using System.ComponentModel;
using CSerializer;

namespace MonolithLib
{
    /// <summary>
    /// Base of the program's data objects: raises PropertyChanged, takes part in file
    /// serialization and can be disposed. Serialize and DeSerialize do nothing here; the tagged
    /// members are handled by CFileSerializableAttr.AutoSerialize.
    /// </summary>
    public class VObjectNotifySerializeBase : INotifyPropertyChanged, ICFileSerializable, IDisposable
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region ICFileSerializable
        public virtual void Serialize(CRasterFileChunkGroup _parent)
        {
        }

        public virtual void DeSerialize(CRasterFileChunkGroup _parent)
        {
        }

        public void AutoSerialize(CRasterFileChunkGroup _group)
        {
            CFileSerializableAttr.AutoSerialize(this, _group);
        }

        public void AutoDeSerialize(CRasterFileChunkGroup _group)
        {
            CFileSerializableAttr.AutoDeSerialize(this, _group);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
        #endregion
    }
}
