/*
 * Builds a render pass as a chain of deferred steps, then replays that chain against a shared
 * RenderingContext. Each builder method wraps its arguments in a delegate inside a RenderingStep,
 * appends it to InstructionsChain and returns the pass, so calls can be chained. Run first runs
 * any dependency pass whose HasExecuted is false, then resets the context, binds this pass's
 * target and executes the steps in order until one returns HALT. Steps act on shared context state
 * (current shader, camera, light, overrides and bindings), so a later step sees what earlier steps
 * and earlier passes left behind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

using System.Xml.Serialization;
using System.Windows;

using CGeometrica;
using CSerializer;

namespace RenderingGeneric
{
    public class RenderingPass
    {
        public string Name = "";
        /// <summary>
        /// Keyed by the pass name given to Requires, and filled in by Requires steps as they
        /// execute rather than when they are built.
        /// </summary>
        public Dictionary<string, RenderingPass> DependencyPasses = new Dictionary<string, RenderingPass>();

        private RenderingContext context;
        public virtual RenderingContext Context
        {
            get { return context; }
        }
        
        /// <summary>
        /// Set at the end of Run and cleared only by Reset. A dependency is skipped while this is
        /// still true from an earlier Run, so dependencies must be reset between frames if they are
        /// to draw again.
        /// </summary>
        public bool HasExecuted;

        private RenderingSwitch mSwitch;
        /// <summary>
        /// A pass with no switch counts as active. The setter drops the value when there is no
        /// switch but still raises the notification.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (Switch == null) return true;
                return Switch.IsActive;
            }
            set
            {
                if (Switch != null) Switch.IsActive = value;
                NotifyPropertyChanged("IsActive");
            }
        }
        public RenderingSwitch Switch
        {
            get { return mSwitch; }
            set
            {
                mSwitch = value;
                NotifyPropertyChanged("Switch");
            }
        }
        /// <summary>
        /// Null means the pass draws to the viewport. FixFBOBinding, CurrentWidth, CurrentHeight
        /// and Blur all branch on this.
        /// </summary>
        public RenderingFBO TargetFBO;
        /// <summary>
        /// Handed to TargetFBO.Bind at the start of Run. It has no effect when the pass draws to
        /// the viewport.
        /// </summary>
        public bool NoBlending;
        
        /// <summary>
        /// Executed in insertion order by Run. The steps are built once and replayed on every Run.
        /// </summary>
        public List<RenderingStep> InstructionsChain = new List<RenderingStep>();

        /// <summary>
        /// A null switch gets a fresh RenderingSwitch owned by this pass. Passing an existing
        /// switch makes passes share activation state, because IsActive writes through to it.
        /// </summary>
        public RenderingPass(RenderingContext rc, string _name, RenderingSwitch _switch)
        {
            context = rc;
            Name = _name;
            if (_switch == null) Switch = new RenderingSwitch();
            else Switch = _switch;
        }

        // set target

        public RenderingPass SetTarget(int _width, int _height, bool _issmooth)
        {
            SetTargetToNewFBO(_width, _height, _issmooth);
            return this;
        }

        public RenderingPass SetTarget(string _target)
        {
            // Copies the other pass's current FBO reference, so a later change to that pass's
            // target is not followed. An unknown name leaves the target unchanged.
            if (Context.renderingPasses.ContainsKey(_target)) SetTargetToFBO(Context.renderingPasses[_target].TargetFBO);
            return this;
        }

        public RenderingPass SetTarget(RenderingFBO _target)
        {
            SetTargetToFBO(_target);
            return this;
        }

        /// <summary>
        /// Called at the start of Run and again inside Blur to return drawing to this pass's own
        /// target after the intermediate blur draw.
        /// </summary>
        public void FixFBOBinding(bool _deactivateblending)
        {
            if (TargetFBO != null) TargetFBO.Bind(_deactivateblending);
            else Context.BindViewportFBO();
        }

        
        // execution

        public void Run()
        {
            // Iterates a snapshot of the dependency values, because modifying a dictionary during
            // enumeration throws. Steps run by a dependency can reach this dictionary.
            List<RenderingPass> safeCopyOfDependenciesPass = new List<RenderingPass>();
            safeCopyOfDependenciesPass.AddRange(DependencyPasses.Values);
            foreach (var pass in safeCopyOfDependenciesPass)
            {
                // Dependencies may run their own dependencies recursively. Each one calls
                // ResetStates and binds its own target, which is why this pass resets and binds
                // only after the loop.
                if (pass.HasExecuted == false) pass.Run();
            }

            // Clears this pass's own flag only now, after its dependencies ran. A pass already
            // marked executed is still rerun when called directly.
            Reset();
            Context.ResetStates();
            Context.CurrentPass = this;

            // Binding happens after the dependencies, so whatever target they bound last is
            // replaced by this pass's target.
            FixFBOBinding(NoBlending);
            foreach (RenderingStep inst in InstructionsChain)
            {
                RenderingStep.PASSCODES retcode = inst.Execute();
                // HALT stops the remaining steps. HasExecuted is still set, so a halted pass
                // counts as run for any pass depending on it.
                if (retcode == RenderingStep.PASSCODES.HALT) break;
            }
            HasExecuted = true;
            Context.CurrentPass = null;

        }

        // controls

        public RenderingPass Activate()
        {
            IsActive = true;
            return this;
        }

        public RenderingPass DeActivate()
        {
            IsActive = false;
            return this;
        }

        public RenderingPass Reset()
        {
            HasExecuted = false;

            return this;
        }

        public RenderingPass SetTargetToNewFBO(int _width, int _height, bool _isSmooth)
        {
            // Creates a new FBO each time it is called. Any previously created target is simply
            // replaced on this pass.
            TargetFBO = Context.CreateFBO(_width, _height, 1, false, _isSmooth);
            return this;
        }

        public RenderingPass SetTargetToSharedFBO(string _passName)
        {
            if (Context.renderingPasses.ContainsKey(_passName))
            {
                TargetFBO = Context.renderingPasses[_passName].TargetFBO;
            }
            return this;
        }

        public RenderingPass SetTargetToFBO(RenderingFBO _FBO)
        {
            TargetFBO = _FBO;
            return this;
        }

        public RenderingPass SetTargetToViewport()
        {
            TargetFBO = null;
            return this;
        }

        /// <summary>
        /// Falls back to the context's view size when drawing to the viewport. CurrentHeight works
        /// the same way.
        /// </summary>
        public int CurrentWidth
        {
            get
            {
                if (TargetFBO == null) return Context.ViewWidth;
                else return TargetFBO.Width;
            }
        }

        public int CurrentHeight
        {
            get
            {
                if (TargetFBO == null) return Context.ViewHeight;
                else return TargetFBO.Height;
            }
        }

        // set camera

        public RenderingPass Camera(Viewer _camera, bool changeCameraSize = false, RenderingSwitch _switch = null, int _width = 0, int _height = 0)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.CurrentCamera = _camera;
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }
        

        
        // set lights

        public RenderingPass Light(Light _light, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                context.Light = _light;
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        // set program

        public RenderingPass ShaderOverride(string _shaderName, UniformSettings _uniforms, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                if (Context.Shaders.ContainsKey(_shaderName)) Context.CurrentShaderOverride = Context.Shaders[_shaderName];
                Context.UniformsOverride = _uniforms;
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass ShaderOverride(ShaderProgram _shader, UniformSettings _uniforms, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.CurrentShaderOverride = _shader;
                Context.UniformsOverride = _uniforms;
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        /// <summary>
        /// Clears both the override shader and the override uniforms together.
        /// </summary>
        public RenderingPass ClearShaderOverride(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.CurrentShaderOverride = null;
                Context.UniformsOverride = null;
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        /// <summary>
        /// A missing name leaves the current shader in place, yet the uniforms are still applied to
        /// whichever shader is current.
        /// </summary>
        public RenderingPass Shader(string _shaderName, UniformSettings _uniforms, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                if (Context.Shaders.ContainsKey(_shaderName)) Context.UseShader(Context.Shaders[_shaderName]);
                Context.ApplyUniforms(_uniforms);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass Shader(ShaderProgram _shader, UniformSettings _uniforms, RenderingSwitch _switch = null) 
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.UseShader(_shader);
                Context.ApplyUniforms(_uniforms);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }
        
        /// <summary>
        /// The name is looked up without a presence check, so it must exist in Context.Shaders when
        /// the step runs. Pair this with a later PopShader.
        /// </summary>
        public RenderingPass PushShader(string _shaderName, UniformSettings _uniforms, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.PushShader(Context.Shaders[_shaderName]);
                Context.ApplyUniforms(_uniforms);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass PushShader(ShaderProgram _shader, UniformSettings _uniforms, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.PushShader(_shader);
                Context.ApplyUniforms(_uniforms);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }
        
        /// <summary>
        /// Must follow a PushShader step, in this pass or an earlier one, for the context's shader
        /// stack to stay balanced.
        /// </summary>
        public RenderingPass PopShader(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.PopShader();
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass SetShaderUniforms(UniformSettings _uniforms, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.ApplyUniforms(_uniforms);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass SetShaderUniformsOverride(UniformSettings _uniforms, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.UniformsOverride = _uniforms;
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }
        
        // draw

        public RenderingPass RenderModels(IEnumerable<IRenderable> _models, RenderingSwitch _switch = null) 
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                foreach (IRenderable mesh in _models) mesh.Render(Context);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass RenderModel(IRenderable _model, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                _model.Render(Context);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }
        
        /// <summary>
        /// Pushes and pops around the draw so the shader that was current before is restored
        /// afterwards. A null shader draws with the current one.
        /// </summary>
        public RenderingPass RenderMesh(RenderingMesh _mesh, ShaderProgram _shader, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                if (_shader != null) context.PushShader(_shader);
                _mesh.Render(Context);
                if (_shader != null) context.PopShader();
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass RenderQuad(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.DrawQuadNoDepth();
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        // bind textures

        public RenderingPass Requires(string _passname, int _at, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                // An unknown pass name is silently ignored, leaving the chain to continue.
                if (!Context.renderingPasses.ContainsKey(_passname)) return RenderingStep.PASSCODES.OK;
                if (!DependencyPasses.ContainsKey(_passname)) DependencyPasses[_passname] = Context.renderingPasses[_passname];
                // A dependency that draws to the viewport has no FBO to bind, so only the
                // dependency is recorded.
                if (Context.renderingPasses[_passname].TargetFBO != null && _at >= 0)
                    Context.BindTexture(Context.renderingPasses[_passname].TargetFBO, _at);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        // blur

        public RenderingPass Blur(double _uBlurSize, RenderingSwitch _switch=null, UniformSettings _shaderUniforms = null, Texture _maskTexture = null, RenderingFBO _blurFBO = null)
        {
            // Fixed texture units: the source image goes in unit 4 and the optional mask in unit
            // 3. A mask is explicitly disabled when absent so a stale binding is not used.
            int targetTextureRegister = 4;
            int maskRegister = 3;
            // The caller's UniformSettings object itself is modified and captured. A uBlurSize
            // already present wins: with uBlurSize 5 in _shaderUniforms, Blur(2.0, ...) blurs with
            // 5.
            UniformSettings uniforms = _shaderUniforms;
            if (uniforms == null) uniforms = new UniformSettings();
            uniforms.SetIfNotThere("uBlurSize", _uBlurSize);

            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                // Blurring needs a texture to read back, so a pass drawing to the viewport skips
                // this step.
                if (TargetFBO == null) return RenderingStep.PASSCODES.OK;
                RenderingFBO blurFBO = _blurFBO;
                if (blurFBO==null) {
                    // The shared context blur buffer is created at 256x256 on first use and reused
                    // by every pass that passes no _blurFBO.
                    if (Context.BlurFBO == null) Context.AddBlurCapacity(256, 256);
                    blurFBO = Context.BlurFBO;
                    
                }
                // The first draw reads TargetFBO through unit 4 and writes into blurFBO with
                // blurx.
                blurFBO.Bind(true);
                
                Context.BindTexture(TargetFBO, targetTextureRegister);
                if (_maskTexture != null) Context.BindTexture(_maskTexture, maskRegister);
                else Context.DisableTexture(maskRegister);
                // If either blur shader is missing, no drawing happens.
                if (Context.Shaders.ContainsKey("blurx") && Context.Shaders.ContainsKey("blury"))
                {

                    ShaderProgram shaderx = Context.Shaders["blurx"];
                    ShaderProgram shadery = Context.Shaders["blury"];

                    Context.PushShader(shaderx);
                    Context.ApplyUniforms(uniforms);

                    Context.DrawQuadNoDepth();
                    Context.PopShader();

                    // The second draw switches back to this pass's target and reads the
                    // intermediate blurFBO through the same unit 4 with blury. The result replaces
                    // the target's content.
                    FixFBOBinding(false);

                    Context.BindTexture(blurFBO, targetTextureRegister);
                    Context.PushShader(shadery);
                    Context.ApplyUniforms(uniforms);

                    Context.DrawQuadNoDepth();
                    Context.PopShader();
                }
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            
            return this;
        }

        public RenderingPass BindTexture(ITexture _texture, int _at, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.BindTexture(_texture, _at);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }
        
        // context

        public RenderingPass EnableDepthTest(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.DepthTest = true;
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }
        
        public RenderingPass DisableDepthTest(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.DepthTest = false;
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass ClearColor(double _r, double _g, double _b, double _a, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.SetClearColor(_r, _g, _b, _a);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        /// <summary>
        /// The array is read when the step runs, so it needs at least four entries then, and later
        /// edits to it are seen.
        /// </summary>
        public RenderingPass ClearColor(double[] _c, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.SetClearColor(_c[0], _c[1], _c[2], _c[3]);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        /// <summary>
        /// Clears the currently bound target, which Run has already bound, or which Blur leaves
        /// bound.
        /// </summary>
        public RenderingPass Clear(bool color, bool depth, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.Clear(color, depth);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass Clear(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.Clear(true, true);
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }
        
        // pass control
        public delegate bool HaltTest(RenderingPass _pass);
        /// <summary>
        /// A null test halts unconditionally. Otherwise the test is asked each time the step runs,
        /// with the running pass as argument.
        /// </summary>
        public RenderingPass Halt(HaltTest _test, RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                if (_test == null) return RenderingStep.PASSCODES.HALT;
                if (_test(pass) == true) return RenderingStep.PASSCODES.HALT;
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass Halt(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                return RenderingStep.PASSCODES.HALT;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        /// <summary>
        /// Appends a caller-supplied step. Returning HALT from it stops the rest of the chain like
        /// Halt does.
        /// </summary>
        public RenderingPass Execute(RenderingStep.PassDelegate _function, RenderingSwitch _switch = null)
        {
            InstructionsChain.Add(new RenderingStep(_function, this, _switch));
            return this;
        }

        public RenderingPass AdditiveBlend(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.SetAdditiveBlend();
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass SubtractiveBlend(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.SetSubtractiveBlend();
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass MultiplyBlend(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.SetMultiplyBlend();
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass NoBlend(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                Context.DisableBlend();
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        public RenderingPass RegularBlend(RenderingSwitch _switch = null)
        {
            RenderingStep.PassDelegate dg = delegate(RenderingPass pass)
            {
                context.SetNormalBlend();
                return RenderingStep.PASSCODES.OK;
            };
            InstructionsChain.Add(new RenderingStep(dg, this, _switch));
            return this;
        }

        // utilitaires

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the IsActive and Switch setters. With no subscribers it does nothing.
        /// </summary>
        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        // special

        public enum COMPOSITINGMETHODS { REGULAR=0, MULTIPLY,ADD,SUBTRACT};

        /// <summary>
        /// Appends five steps that share _switch: bind the shadow pass at unit 4, multiply blend,
        /// shader, full-screen quad, then back to regular blending. The final RegularBlend keeps
        /// later steps from inheriting multiply blending.
        /// </summary>
        public RenderingPass ApplyShadows(string _shadowPassName, RenderingSwitch _switch, UniformSettings _shaderUniforms, string _shader = "")
        {
            int shadowsRegister = 4;
            Requires(_shadowPassName, shadowsRegister, _switch);
            UniformSettings uniforms = _shaderUniforms;
            if (uniforms == null) uniforms = new UniformSettings();
            // A caller-supplied uColor is kept. Otherwise shadows default to black at alpha 0.5,
            // and the supplied UniformSettings object is modified in place.
            uniforms.SetIfNotThere("uColor", new CVector4(0, 0, 0, 0.5));

            MultiplyBlend(_switch);

            // An empty shader name selects the built-in "shadowcomposite" program, looked up when
            // the step runs.
            if (_shader == "") Shader("shadowcomposite", uniforms, _switch);
            else Shader(_shader, uniforms, _switch);

            RenderQuad(_switch);
            RegularBlend(_switch);
            return this;
        }

        /// <summary>
        /// Composites the named edge pass over this pass's target with the blend chosen by _method.
        /// The structure and ordering match ApplyShadows.
        /// </summary>
        public RenderingPass ApplyEdges(string _edgePassName, RenderingSwitch _switch, COMPOSITINGMETHODS _method, UniformSettings _shaderUniforms, string _shader = "")
        {
            int edgesRegister = 4;
            Requires(_edgePassName, edgesRegister, _switch);
            UniformSettings uniforms = _shaderUniforms;
            if (uniforms == null) uniforms = new UniformSettings();
            // Defaults apply only to keys the caller did not set: transparent black uColor and
            // zero uSoften.
            uniforms.SetIfNotThere("uColor", new CVector4(0, 0, 0, 0));
            uniforms.SetIfNotThere("uSoften", 0.0);

            // REGULAR and any other value fall through to RegularBlend.
            if (_method == COMPOSITINGMETHODS.MULTIPLY) MultiplyBlend(_switch);
            else if (_method == COMPOSITINGMETHODS.ADD) AdditiveBlend(_switch);
            else if (_method == COMPOSITINGMETHODS.SUBTRACT) SubtractiveBlend(_switch);
            else RegularBlend(_switch);
            // An empty shader name selects "edgecomposite". A missing program leaves the current
            // shader in use for the quad.
            if (_shader == "") Shader("edgecomposite", uniforms, _switch);
            else Shader(_shader, uniforms, _switch);
            RenderQuad(_switch);
            // Restores regular blending after the quad whichever method was chosen, so later steps
            // start from normal blending.
            RegularBlend(_switch);
            return this;
        }
    }


    
}
