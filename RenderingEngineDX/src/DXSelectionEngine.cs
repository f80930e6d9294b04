/*
 * Picks objects by colour IDs. Each selectable is drawn with its 32-bit selection ID packed into
 * the four colour channels of a shader variable, and Pick renders one selection class through a
 * pick matrix into a 3×3 offscreen target. It then reads back colour and depth and takes the ID
 * under the centre pixel if enough of the nine pixels agree. It looks that object up in the class
 * and unprojects the centre depth into a 3D point. The FBO and both selection shaders are created
 * on the first Pick that finds a non-empty class.
 */
using System;
using System.Text;
using RenderingGeneric;
using CGeometrica;

namespace RenderingEngineDX
{
    public class DXSelectionEngine:SelectionEngine
    {
        public ShaderProgram SelectionShader;
        public ShaderProgram SelectionShaderSprite;

        public RenderingFBO FBO;
        const Int32 TextureSize = 3;
        public Byte[] TextureData = new Byte[TextureSize * TextureSize * 4];
        public float[] DepthData = new float[TextureSize * TextureSize];

        public override void RenderSelectable(ISelectable s)
        {
            // Each byte of the ID becomes a 0..1 channel value, and reading the 8-bit target back
            // with ToUInt32 in the same byte order restores the ID. Example: ID 258 gives bytes 2,
            // 1, 0, 0 and colour (2/255, 1/255, 0, 0).
            var bytes = BitConverter.GetBytes(s.SelectionID);
            SelectionShader.Set("Index", bytes[0] / 255.0, bytes[1] / 255.0, bytes[2] / 255.0, bytes[3] / 255.0);
            SelectionShaderSprite.Set("Index", bytes[0] / 255.0, bytes[1] / 255.0, bytes[2] / 255.0, bytes[3] / 255.0);
            s.RenderForSelection(Context);
        }

        public override ISelectable Pick(Int32 _selectionclass, double x, double y, double pickwidth, double pickheight, Viewer camera)
        {
            // try to get the selection class object
            SelectablePass select_class;
            // Unknown or empty classes return null before any GPU work.
            if (!Selectables.TryGetValue(_selectionclass, out select_class)||select_class.Count==0) return null;
            if (SelectionShader == null)
            {
                FBO = Context.CreateFBO(TextureSize, TextureSize, false);
                SelectionShader = Context.CreateShader("SELECTOR");
                SelectionShader.Initialize(Properties.Resources.selection);
                SelectionShaderSprite = Context.CreateShader("SELECTORSPRITE");
                SelectionShaderSprite.Initialize(Properties.Resources.selectionSprite);
                SelectionShader.SetVariant(SelectionShaderSprite, SHADERVARIANTS.Selection);
            }

            uint selected_id = 0;
            ISelectable selected_obj=null;

            // setup the piking matrix
            Mouse2D=new CVector(x,y,0);

            Context.ResetStates();
            Context.DepthTest = true;
         
            // now render in a small viewport
            FBO.Bind();
            
            CMatrix PickMatrix = new CMatrix();
           
            PickMatrix.MakePickMatrix(x, y, pickwidth, pickheight, Context.ViewWidth, Context.ViewHeight);
            // Clearing to 0 makes 0 mean no object, so selection IDs are expected to be non-zero.
            Context.SetClearColor(0, 0, 0, 0);
            Context.Clear(true, true);
            Context.CurrentShaderOverride = SelectionShader;
            Context.CurrentCamera = camera;
            Context.PushPreMultiplyProjectionMatrix(PickMatrix);
            Context.DepthTest = true;
            Context.DisableBlend();
            Context.Draw.PointSize(4);
            Context.Draw.LineWidth(4);
            select_class.RenderForSelection(Context);
            Context.PopProjectionMatrix();
            Context.CurrentShaderOverride = null;

            FBO.UnBind();
            (FBO as DXFBO).ReadColor(0, 0, 0,TextureSize,TextureSize,ref TextureData);
            (FBO as DXFBO).ReadDepth(0,0,TextureSize,TextureSize,ref DepthData);

            // find the most popular object in the small render window
                        var idlist = new UInt32[TextureSize*TextureSize];
                        for(int i=0;i<TextureSize*TextureSize;i++)
                        {
                            idlist[i]=BitConverter.ToUInt32(TextureData,i*4);
                        }

                        // find the first entry from the middle of the pixel data
                        int df=(TextureSize / 2) * TextureSize + TextureSize / 2;
                        selected_id = BitConverter.ToUInt32(TextureData, df * 4);
                        if(selected_id!=0)
                        {
                            // now find how many other entries are there with same values
                            int numsamefound = 1;
                            for(int i=0;i<TextureSize*TextureSize;i++)
                            {
                                if (i != df && selected_id == idlist[i]) numsamefound++;
                            }
                            // Integer 9/2 is 4, so the centre ID must fill at least 4 of the 9
                            // pixels, centre included, or the pick is rejected.
                            if (numsamefound < TextureSize * TextureSize / 2) selected_id = 0;
                        }



            // is there a object ?
            if (selected_id != 0)
            {
                // get it from the attribute list
                selected_obj=select_class.GetSelectable(selected_id);

                // get depth at the picking spot
                var mindepth = DepthData[(TextureSize/2)*TextureSize + TextureSize/2];

                // Mouse3D is updated only when an object is picked; otherwise it keeps its
                // previous value.
                Mouse2D.z = mindepth;
                camera.UnProject(ref Mouse2D, ref Mouse3D);

            }

            return selected_obj;
        }

        public override SelectablePass  CreateSelectablePass()
        {
            return new SelectablePass();
        }

        public DXSelectionEngine(RenderingContext _context):base(_context) 
        {

        }

    }
}
