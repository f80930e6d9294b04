/*
 * Builds the root with a GL context on the form's viewport, then attaches the GL UI manager.
 */
using MonolithCore;
using GLGeometry;
using MonolithLib;

namespace Monolith
{
	public class VoxelDataRoot: MLRoot
	{
		public VoxelDataRoot(VoxelImageLayout _layout,MonoForm _mainForm): base(_layout,new GLRenderingContext(_mainForm.GLViewport))
		{
			UIMan = new UIManagerGL(this,_mainForm);
		}
	}
}
