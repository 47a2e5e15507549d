using System;
using System.Drawing;
using System.IO;
using Alvetro.Utils;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec.Shaders
{
    /// <summary>
    /// A GLSL program built from the files shaders/&lt;name&gt;.vert and shaders/&lt;name&gt;.frag beside the program.
    /// </summary>
    public class Shader
    {
        public static string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shaders");

        private int _program;

        public bool IsValid { get { return _program > 0; } }

        public int GetProgramID { get { return _program; } }

        private Shader(int program)
        {
            _program = program;
        }

        /// <summary>Compiles and links the named shader; null (the reason logged) when its files are missing or do not build.</summary>
        public static Shader Load(string name)
        {
            string vs = Path.Combine(Folder, name + ".vert"), fs = Path.Combine(Folder, name + ".frag");
            if (!File.Exists(vs) || !File.Exists(fs))
            {
                ECrashLog.sLogMessage("[Shader] Missing shader files for " + name + " in " + Folder);
                return null;
            }
            Shader s = FromSource(name, File.ReadAllText(vs), File.ReadAllText(fs));
            s?.Watch(name);
            return s;
        }

        /// <summary>Run after Start has rebuilt the program because its files changed on disk (shaders made by Load only).</summary>
        public Action onUpdated;

        private string _name;
        private FileSystemWatcher _watcher;
        private volatile bool _changed;

        private void Watch(string name)
        {
            _name = name;
            _watcher = new FileSystemWatcher(Folder, name + ".*") { EnableRaisingEvents = true };
            _watcher.Changed += (o, e) => _changed = true;
        }

        // On the GL thread: builds the program again from the changed files, keeping the old one when they do not build.
        private void Rebuild()
        {
            _changed = false;
            Shader s = FromSource(_name, File.ReadAllText(Path.Combine(Folder, _name + ".vert")), File.ReadAllText(Path.Combine(Folder, _name + ".frag")));
            if (s == null)
                return;
            Reset();
            _program = s._program;
            onUpdated?.Invoke();
        }

        /// <summary>Compiles and links a program from its sources; null (the reason logged) when it does not build.</summary>
        public static Shader FromSource(string name, string vertexSource, string fragmentSource)
        {
            int v = Compile(name, ShaderType.VertexShader, vertexSource);
            int f = Compile(name, ShaderType.FragmentShader, fragmentSource);
            if (v == 0 || f == 0)
            {
                if (v != 0) GL.DeleteShader(v);
                if (f != 0) GL.DeleteShader(f);
                return null;
            }
            int p = GL.CreateProgram();
            GL.AttachShader(p, v);
            GL.AttachShader(p, f);
            GL.LinkProgram(p);
            GL.DeleteShader(v);
            GL.DeleteShader(f);
            int ok;
            GL.GetProgram(p, GetProgramParameterName.LinkStatus, out ok);
            if (ok == 0)
            {
                ECrashLog.sLogMessage("[Shader] " + name + " does not link: " + GL.GetProgramInfoLog(p));
                GL.DeleteProgram(p);
                return null;
            }
            return new Shader(p);
        }

        private static int Compile(string name, ShaderType type, string source)
        {
            int s = GL.CreateShader(type);
            GL.ShaderSource(s, source);
            GL.CompileShader(s);
            int ok;
            GL.GetShader(s, ShaderParameter.CompileStatus, out ok);
            if (ok != 0)
                return s;
            ECrashLog.sLogMessage("[Shader] " + name + " " + type + " does not compile: " + GL.GetShaderInfoLog(s));
            GL.DeleteShader(s);
            return 0;
        }

        public void Start()
        {
            if (_changed)
                Rebuild();
            GL.UseProgram(_program);
        }
        public void Stop() { GL.UseProgram(0); }

        public void Reset()
        {
            if (_program > 0)
                GL.DeleteProgram(_program);
            _program = 0;
        }

        private int Location(string name) { return GL.GetUniformLocation(_program, name); }

        public void SetUniform(string name, float v) { GL.Uniform1(Location(name), v); }
        public void SetUniform(string name, int v) { GL.Uniform1(Location(name), v); }

        /// <summary>An array uniform of vectors with the given number of components (1..4).</summary>
        public void SetUniform(string name, float[] v, int components)
        {
            int loc = Location(name), n = v.Length / components;
            switch (components)
            {
                case 1: GL.Uniform1(loc, n, v); break;
                case 2: GL.Uniform2(loc, n, v); break;
                case 3: GL.Uniform3(loc, n, v); break;
                default: GL.Uniform4(loc, n, v); break;
            }
        }

        /// <summary>An array uniform of integer vectors with the given number of components (1..4).</summary>
        public void SetUniform(string name, int[] v, int components)
        {
            int loc = Location(name), n = v.Length / components;
            switch (components)
            {
                case 1: GL.Uniform1(loc, n, v); break;
                case 2: GL.Uniform2(loc, n, v); break;
                case 3: GL.Uniform3(loc, n, v); break;
                default: GL.Uniform4(loc, n, v); break;
            }
        }

        public void SetUniform(string name, Color c) { GL.Uniform4(Location(name), c.R / 255f, c.G / 255f, c.B / 255f, c.A / 255f); }

        public void SetUniformMat4x4(string name, float[] m, bool transpose) { GL.UniformMatrix4(Location(name), 1, transpose, m); }
    }

    /// <summary>The textures one filter pass hands to the next, and the selection outline settings.</summary>
    public class ShaderParameters
    {
        public int screenTex;
        public int depthTex;
        public int stencilTex;
        public bool outlineActivated;
        public int outlineWidth = 4;
        public Color outlineColor = Color.Yellow;
    }

    /// <summary>A screen-space filter: takes the scene's colour and depth textures and renders into its own.</summary>
    public abstract class IglFilter
    {
        public bool Enabled = true;
        public bool IsValid { get; protected set; }
        public int ScreenWidth { get; protected set; }
        public int ScreenHeight { get; protected set; }

        public virtual void Reset()
        {
            IsValid = false;
            ScreenWidth = 0;
            ScreenHeight = 0;
        }

        public abstract bool Init(int width, int height);
        public abstract void Shade(ShaderParameters spParam);
        public abstract int GetColorTexture();
        public abstract int GetDepthTexture();
    }
}
