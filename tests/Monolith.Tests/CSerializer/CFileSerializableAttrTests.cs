/*
 * Saves an object through the attribute-driven serializer to a raster file, reads it back and
 * checks what was restored. Marked members are restored automatically: a private field, a
 * property, and a nested object that has to be created on load. The object's own Serialize and
 * DeSerialize carry the rest, a string token and a list of parts. The test also pins the order:
 * the object's DeSerialize runs only after the marked members are back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CSerializer;
using Xunit;

namespace Monolith.Tests.CSerializer
{
    public class CFileSerializableAttrTests
    {
        /// <summary>
        /// Only Label is marked, and Part's own Serialize and DeSerialize do nothing. Unmarked is
        /// therefore never written, and after loading it keeps its initializer value of 1 rather
        /// than the source's 9.
        /// </summary>
        class Part : ICFileSerializable
        {
            [CFileSerializableAttr]
            public string Label;
            public int Unmarked = 1;

            public void Serialize(CRasterFileChunkGroup _parent) { }
            public void DeSerialize(CRasterFileChunkGroup _parent) { }
        }

        class Model : ICFileSerializable
        {
            /// <summary>
            /// A private field is marked, so the serializer has to reach non-public fields too.
            /// </summary>
            [CFileSerializableAttr]
            int count;
            [CFileSerializableAttr]
            public double[] Values { get; set; }
            /// <summary>
            /// A fresh Model has a null Child. The test reads dst.Child.Label after loading, so
            /// ShouldCreateNew must make the serializer build the Part itself.
            /// </summary>
            [CFileSerializableAttr(ShouldCreateNew = true)]
            public Part Child;
            /// <summary>
            /// Parts is not marked. It travels only through the list overloads called in Serialize
            /// and DeSerialize, under the name "Parts".
            /// </summary>
            public List<Part> Parts = new List<Part>();
            public string Extra;
            public int CountSeenOnLoad = -1;

            public int Count { get { return count; } set { count = value; } }

            /// <summary>
            /// The token names "Extra" and "Parts" must match those read in DeSerialize, or the
            /// values are not found on load.
            /// </summary>
            public void Serialize(CRasterFileChunkGroup _parent)
            {
                _parent.AddToken("Extra", Extra);
                CFileSerializableAttr.AutoSerialize(Parts, _parent, "Parts");
            }

            public void DeSerialize(CRasterFileChunkGroup _parent)
            {
                Extra = _parent.GetDataByName<string>("Extra");
                CFileSerializableAttr.AutoDeSerialize(Parts, _parent, "Parts");
                // runs after the marked members have been restored
                CountSeenOnLoad = count;
            }
        }

        [Fact]
        public void MarkedMembersNestedObjectsAndListsRoundTripThroughFile()
        {
            Model src = new Model { Count = 5, Values = new[] { 0.5, -2.0 }, Extra = "hand" };
            src.Child = new Part { Label = "child", Unmarked = 9 };
            src.Parts.Add(new Part { Label = "a" });
            src.Parts.Add(new Part { Label = "b" });

            string fname = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".crf");
            try
            {
                CRasterFile f = new CRasterFile();
                CFileSerializableAttr.AutoSerialize(src, f.Root.AddGroup("Model"));
                f.Write(fname);

                CRasterFile g = new CRasterFile();
                g.Read(fname);
                Model dst = new Model();
                CFileSerializableAttr.AutoDeSerialize(dst, g.Root.GetGroup("Model"));

                Assert.Equal(5, dst.Count);
                // A fresh Model holds count = 0, so CountSeenOnLoad would be 0 if DeSerialize ran
                // before the marked field was restored.
                Assert.Equal(5, dst.CountSeenOnLoad);
                Assert.Equal(new[] { 0.5, -2.0 }, dst.Values);
                Assert.Equal("hand", dst.Extra);
                Assert.Equal("child", dst.Child.Label);
                // The source had Unmarked = 9, but only the initializer's 1 comes back.
                Assert.Equal(1, dst.Child.Unmarked);
                Assert.Equal(new[] { "a", "b" }, dst.Parts.ConvertAll(p => p.Label));
            }
            finally
            {
                File.Delete(fname);
            }
        }
    }
}
