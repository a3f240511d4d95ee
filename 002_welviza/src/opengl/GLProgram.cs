/*
 * Compiles a vertex and fragment shader pair into one GL program and wraps the calls that feed it.
 * Uniform setters look up the location by name on every call. Attribute setters point GL at
 * managed float arrays, which stay pinned, and the draw calls render from those arrays. Use must
 * come before setting uniforms, because GL uniform calls act on the program in use. Release unpins
 * every array and deletes the program, after which Use throws.
 */
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace welviza.opengl
{
    public class GLProgram
    {

        /// <summary>
        /// GL name of the linked program, or -1 once Release has deleted it.
        /// </summary>
        public int ProgramId { get; private set; }

        /// <summary>
        /// GL reads an attribute's client array at each draw, so it stays pinned until the
        /// location gets another array or the program is released.
        /// </summary>
        private readonly Dictionary<int, GCHandle> pinnedAttributes = new Dictionary<int, GCHandle>();

        public GLProgram(string vertexShader, string fragmentShader)
        {
            ProgramId = Create(vertexShader, fragmentShader);
        }

        public void Use()
        {
            // -1 only arises after Release, so this check stops a released wrapper from being
            // bound.
            if (ProgramId == -1)
            {
                throw new Exception("program not created");
            }
            GL.UseProgram(ProgramId);
        }

        public int GetUniform(string name)
        {
            return GL.GetUniformLocation(ProgramId, name);
        }

        public int GetAttribute(string name)
        {
            return GL.GetAttribLocation(ProgramId, name);
        }

        public void SetUniform(string name, int value)
        {
            GL.Uniform1(GL.GetUniformLocation(ProgramId, name), value);
        }

        public void SetUniform(string name, float value)
        {
            GL.Uniform1(GL.GetUniformLocation(ProgramId, name), value);
        }

        public void SetUniform2(string name, float[] value)
        {
            // The count is the number of vec2 values in the array, so a 6-float array sets a vec2
            // array of 3 elements.
            GL.Uniform2(GL.GetUniformLocation(ProgramId, name), value.Length / 2, value);
        }

        public void SetUniform3(string name, float[] value)
        {
            GL.Uniform3(GL.GetUniformLocation(ProgramId, name), value.Length / 3, value);
        }

        public void SetUniform4(string name, float[] value)
        {
            GL.Uniform4(GL.GetUniformLocation(ProgramId, name), value.Length / 4, value);
        }

        public void SetAttribute(string name, float[] data)
        {
            // Two floats per vertex, tightly packed, starting at the first element.
            SetAttribute(name, 2, 0, data, 0);
        }

        public void SetAttribute(string name, int size, int stride, float[] data, int offset)
        {
            // With no array buffer bound, GL reads the last argument as a client memory address
            // rather than as an offset into a buffer object.
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            int loc = GL.GetAttribLocation(ProgramId, name);
            GL.EnableVertexAttribArray(loc);
            GL.VertexAttribPointer(loc, size, VertexAttribPointerType.Float, false, stride, Pin(loc, data, offset));
        }

        public void SetAttribute(int location, float[] data)
        {
            // A stride of 8 bytes is two floats, the same spacing as tightly packed two-component
            // data.
            SetAttribute(location, 2, 8, data, 0);
        }

        public void SetAttribute(int location, int size, int stride, float[] data, int offset)
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.VertexAttribPointer(location, size, VertexAttribPointerType.Float, false, stride, Pin(location, data, offset));
            GL.EnableVertexAttribArray(location);
        }

        public void BindTexture(string name, int textureId, int unit = 0)
        {
            // Texture units are consecutive enum values, so unit 2 selects Texture2. The sampler
            // uniform receives the unit index, not the texture name.
            GL.ActiveTexture(TextureUnit.Texture0 + unit);
            GL.BindTexture(TextureTarget.Texture2D, textureId);
            SetUniform(name, unit);
        }

        public void DrawTriangleStrip(int count)
        {
            GL.DrawArrays(PrimitiveType.TriangleStrip, 0, count);
        }

        public void Draw(PrimitiveType mode, int count)
        {
            GL.DrawArrays(mode, 0, count);
        }

        private IntPtr Pin(int location, float[] data, int offset)
        {
            // Each location holds at most one pinned array. The previous one is unpinned first, so
            // repeated draws with new arrays don't pile up handles.
            GCHandle old;
            if (pinnedAttributes.TryGetValue(location, out old))
            {
                old.Free();
            }
            pinnedAttributes[location] = GCHandle.Alloc(data, GCHandleType.Pinned);
            // offset counts floats, not bytes: offset 2 starts at the third float.
            return Marshal.UnsafeAddrOfPinnedArrayElement(data, offset);
        }

        public void Release()
        {
            foreach (GCHandle pinned in pinnedAttributes.Values)
            {
                pinned.Free();
            }
            pinnedAttributes.Clear();
            if (ProgramId != -1)
            {
                GL.DeleteProgram(ProgramId);
                ProgramId = -1;
            }
        }

        public static int Create(string vertexShader, string fragmentShader)
        {
            int prog = GL.CreateProgram();
            int vertexShaderId = GL.CreateShader(ShaderType.VertexShader);
            int fragmentShaderId = GL.CreateShader(ShaderType.FragmentShader);
            GL.ShaderSource(vertexShaderId, vertexShader);
            GL.ShaderSource(fragmentShaderId, fragmentShader);
            GL.CompileShader(vertexShaderId);
            GL.CompileShader(fragmentShaderId);
            GL.AttachShader(prog, vertexShaderId);
            GL.AttachShader(prog, fragmentShaderId);
            GL.LinkProgram(prog);
            // The linked program keeps its compiled code, so the shader objects can be detached
            // and deleted right after linking.
            GL.DetachShader(prog, vertexShaderId);
            GL.DetachShader(prog, fragmentShaderId);
            GL.DeleteShader(vertexShaderId);
            GL.DeleteShader(fragmentShaderId);
            return prog;
        }
    }
}
