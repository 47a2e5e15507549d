/*
 * Pools arrays by power-of-two size so they can be reused instead of allocated again.
 * BufferManager<T> keeps one stack of free arrays per size class n, holding arrays of length 2^n,
 * popping on acquire and pushing on recycle, while counters record allocations and last use for
 * status text, memory totals and eviction of the least recently used class. EDataManager holds one
 * BufferManager each for float, int, byte and ushort in a lazily created singleton and exposes
 * static acquire and recycle wrappers. OnTimer trims the oldest float and int class at most once
 * per second.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Alvetro.Utils {
    public class EDataManager {
        public class BufferManager<T> {
            [DebuggerDisplay("cached={Count},m_nLastUsage={m_nLastUsage}")]
            private class BufferStack : Stack<T[]> {
                public int m_nNumAllocated = 0;
                public int m_nLastUsage = 0;
                public void FreeBuffers() {
                    // Only pooled arrays are dropped; arrays still handed out stay counted as
                    // allocated.
                    this.m_nNumAllocated -= this.Count;
                    this.Clear();
                }
            }

            private List<BufferStack> m_vContainers = new List<BufferStack>();
            /// <summary>
            /// Rises on every acquire and serves as the clock that FreeOldest compares.
            /// </summary>
            public int m_nAquireCount = 0;
            /// <summary>
            /// Net number of arrays out: raised by acquire, lowered by recycle.
            /// </summary>
            public int m_nAquiredBuffers = 0;
            public T[] AquireBuffer(int nSize) {
                int n = 0;
                while ((1 << n) < nSize) n++;
                T[] res;

                // This lock guards the list, every stack and every counter, which are also read
                // under it by the status and eviction methods.
                lock (this.m_vContainers) {
                    this.m_nAquiredBuffers++;
                    // Grows the list so index n exists before it is used.
                    while (n >= this.m_vContainers.Count)
                        this.m_vContainers.Add(new BufferStack());

                    var item = this.m_vContainers[n];
                    this.m_nAquireCount++;
                    // Stamps this size class so FreeOldest sees it as recently used.
                    item.m_nLastUsage = this.m_nAquireCount;
                    if (item.Count > 0) {
                        res = item.Pop();
                    } else {
                        res = new T[1 << n];
                        this.m_vContainers[n].m_nNumAllocated++;
                    }
                }
                return res;
            }
            public void RecycleBuffer(ref T[] a) {
                if (a != null) {
                    int n = 0;
                    while ((1 << n) < a.Length) n++;

                    lock (this.m_vContainers) {
                        this.m_nAquiredBuffers--;
                        while (n >= this.m_vContainers.Count)
                            this.m_vContainers.Add(new BufferStack());
                        this.m_vContainers[n].Push(a);
                    }
                    // Nulling the caller's reference keeps it from using an array that now belongs
                    // to the pool.
                    a = null;
                }
            }
            public string GetStatus() {
                string res = "";
                lock (this.m_vContainers) {
                    int c = 0;
                    int unallocMem = 0;
                    int allocatedMem = 0;

                    int usedMem = 0;
                    foreach (var container in this.m_vContainers) {
                        if (container.m_nNumAllocated > 0) {
                            int un = container.Count;
                            int al = container.m_nNumAllocated;
                            // Arrays handed out are those allocated but not in the stack: 5
                            // allocated with 2 free gives 3 in use, 60%.
                            int corrupted = al - un;
                            int percentage = 100 * corrupted / container.m_nNumAllocated;
                            res += c + ": " + corrupted + "/" + container.m_nNumAllocated + " (" + percentage + "%)\n";

                            // Totals are in elements, 2^c per array, and become bytes once
                            // multiplied by the element size.
                            allocatedMem += container.m_nNumAllocated * (1 << c);
                            unallocMem += un * (1 << c);
                            usedMem += corrupted * (1 << c);
                        }
                        c++;
                    }

                    // Marshal.SizeOf gives the unmanaged size of T, such as 4 bytes for float.
                    int tSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));

                    var unbytes = unallocMem * tSize;
                    var bytes = allocatedMem * tSize;
                    var usebytes = usedMem * tSize;


                    res += "Waste bytes: " + EUtil.Format(unbytes, "bytes", 1) + "\n";
                    res += "Memory Usage (inuse)/(allocated) " + EUtil.Format(usebytes, "", 1) + "/" + EUtil.Format(bytes, "", 1) + " bytes";
                }
                return res;
            }
            public int GetNumAquiredBuffers() {
                return this.m_nAquiredBuffers;
            }
            public int GetMemoryUsage() {
                int allocatedMem = 0;
                lock (this.m_vContainers) {
                    int tSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
                    int N = 1;
                    for (int i = 0; i < this.m_vContainers.Count; i++) {
                        // N doubles each step so it always equals 2^i, the array length of class
                        // i.
                        allocatedMem += this.m_vContainers[i].m_nNumAllocated * N * tSize;
                        N = N << 1;
                    }
                }
                return allocatedMem;
            }


            /// <summary>
            /// Chooses the non-empty class with the smallest last-usage stamp; classes with nothing
            /// pooled are skipped, and the result is false when all are empty.
            /// </summary>
            public bool FreeOldest() {
                BufferStack oldest = null;
                lock (this.m_vContainers) {
                    foreach (var s in this.m_vContainers) {
                        if (s.Count > 0) {
                            if (oldest == null) {
                                oldest = s;
                            } else if (s.m_nLastUsage < oldest.m_nLastUsage) {
                                oldest = s;
                            }
                        }
                    }
                    if (oldest != null) oldest.FreeBuffers();
                }
                return oldest != null;
            }
        }


        #region static stuff
        private static EDataManager s_Instance;
        static EDataManager Instance() {
            if (s_Instance == null) {
                s_Instance = new EDataManager();
            }
            return s_Instance;
        }
        /// <summary>
        /// The next static call builds a fresh singleton with empty pools.
        /// </summary>
        public static void Reset() {
            s_Instance = null;
        }
        #endregion
        public EDataManager.BufferManager<float> m_FloatBufferManager = new EDataManager.BufferManager<float>();
        public EDataManager.BufferManager<int> m_IntBufferManager = new EDataManager.BufferManager<int>();
        public EDataManager.BufferManager<byte> m_ByteBufferManager = new EDataManager.BufferManager<byte>();
        public EDataManager.BufferManager<ushort> m_UShortBufferManager = new EDataManager.BufferManager<ushort>();

        private DateTime m_LastCleanup = DateTime.Now;
        private EDataManager() {
        }

        /// <summary>
        /// recycle buffers which have not been used in a while
        /// </summary>
        private bool Cleanup() {
            bool change = false;
            var t = DateTime.Now;

            // Trimming runs at most once per second and only touches the float and int pools.
            if ((t - m_LastCleanup).TotalMilliseconds > 1000) {
                change |= m_FloatBufferManager.FreeOldest();
                change |= m_IntBufferManager.FreeOldest();

                m_LastCleanup = t;
            }

            return change;
        }
        /// <summary>
        /// Returns true when a size class was freed.
        /// </summary>
        public static bool OnTimer() {
            return Instance().Cleanup();
        }
        public static int GetAllocatedMemoryFloat() {
            return Instance().m_FloatBufferManager.GetMemoryUsage();
        }

        public static float[] AquireFloatArray(int nSize) {

            return Instance().m_FloatBufferManager.AquireBuffer(nSize);
        }
        public static void RecycleFloatArray(ref float[] a) {
            Instance().m_FloatBufferManager.RecycleBuffer(ref a);
        }
        public static void RecycleByteArray(ref byte[] a) {
            Instance().m_ByteBufferManager.RecycleBuffer(ref a);
        }

        public static int GetAllocatedMemoryInt() {
            return Instance().m_IntBufferManager.GetMemoryUsage();
        }
        public static int GetAquiredIntBuffers() {
            return Instance().m_IntBufferManager.GetNumAquiredBuffers();
        }


        public static int[] AquireIntArr(int nSize) {
            return Instance().m_IntBufferManager.AquireBuffer(nSize);
        }

        public static ushort[] AquireUShortArr(int nSize) {
            return Instance().m_UShortBufferManager.AquireBuffer(nSize);
        }


        public static void RecycleIntArr(ref int[] a) {
            Instance().m_IntBufferManager.RecycleBuffer(ref a);
        }

        public static void RecycleArray(ref ushort[] a) {
            Instance().m_UShortBufferManager.RecycleBuffer(ref a);
        }

        public static string GetFloatStatus() {
            return Instance().m_FloatBufferManager.GetStatus();

        }
        public static string GetIntStatus() {
            return Instance().m_IntBufferManager.GetStatus();
        }
        public static string GetUShortStatus() {
            return Instance().m_UShortBufferManager.GetStatus();
        }

        public static byte[] AquireByteArr(int nSize) {
            return Instance().m_ByteBufferManager.AquireBuffer(nSize);
        }
    }
}
