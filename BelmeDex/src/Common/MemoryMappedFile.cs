using System;
using System.IO.MemoryMappedFiles;

namespace BelmeDex.Common
{
    /// <summary>
    /// Named shared memory holding the main window handle, so that a second start can find the
    /// running instance.
    /// </summary>
    public class MemoryMappedFile
    {
        public enum FileAccess
        {
            ReadWrite = MemoryMappedFileAccess.ReadWrite
        }

        /// <summary>
        /// Kept open for the life of the process; the memory goes away with the last handle.
        /// </summary>
        private readonly System.IO.MemoryMappedFiles.MemoryMappedFile _memory;

        private MemoryMappedFile(System.IO.MemoryMappedFiles.MemoryMappedFile memory)
        {
            _memory = memory;
        }

        public static MemoryMappedFile CreateMMF(string name, FileAccess access, int size)
        {
            try
            {
                return new MemoryMappedFile(System.IO.MemoryMappedFiles.MemoryMappedFile.CreateOrOpen(name, size, (MemoryMappedFileAccess)access));
            }
            catch (Exception ex)
            {
                throw new SharedMemoryException("共享内存创建失败：" + name, ex);
            }
        }

        public void WriteHandle(IntPtr handle)
        {
            try
            {
                using (MemoryMappedViewAccessor accessor = _memory.CreateViewAccessor(0, sizeof(Int64)))
                {
                    accessor.Write(0, handle.ToInt64());
                }
            }
            catch (Exception ex)
            {
                throw new SharedMemoryException("共享内存写入失败", ex);
            }
        }

        public static IntPtr ReadHandle(string name)
        {
            try
            {
                using (var memory = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(name, MemoryMappedFileRights.Read))
                using (MemoryMappedViewAccessor accessor = memory.CreateViewAccessor(0, sizeof(Int64), MemoryMappedFileAccess.Read))
                {
                    return new IntPtr(accessor.ReadInt64(0));
                }
            }
            catch (Exception ex)
            {
                throw new SharedMemoryException("共享内存读取失败：" + name, ex);
            }
        }
    }
}
