/*
 * Converts a username and password into a text blob and back through native calls keyed by a seed
 * string, and stores the blob in a file. SaveProtectData and GetProtectData resolve the path, use
 * its file name as the seed and call ProtectDataPW or UnProtectDataPW. Those copy each string into
 * a BSTR, pass raw pointers and lengths to the native call, rebuild managed strings from the
 * filled buffers, then zero and free every BSTR.
 */
namespace FenriTro {
    
    
    public class HVCrypto {
        
        /// <summary>
        /// Returns the native call's count. Zero leaves EncBlob empty, and any other value sets
        /// EncBlob to the text the native call wrote.
        /// </summary>
        public unsafe uint ProtectDataPW(string username, string password, string Seed, ref string EncBlob) {
            uint rslt = 0;
            
            // A 1000-character placeholder makes StringToBSTR allocate an output buffer of that
            // size, and 1000 is passed as its capacity.
            EncBlob = new string('3', 1000);
            
            char* u;
            char* p;
            char* s;
            char* b;
            
            System.IntPtr ptrStr;
            System.IntPtr ptrStr2;
            System.IntPtr ptrStr3;
            System.IntPtr ptrStr4;
            
            ptrStr = System.Runtime.InteropServices.Marshal.StringToBSTR(username) ;
            ptrStr2 = System.Runtime.InteropServices.Marshal.StringToBSTR(password) ;
            ptrStr3 = System.Runtime.InteropServices.Marshal.StringToBSTR(Seed) ;
            ptrStr4 = System.Runtime.InteropServices.Marshal.StringToBSTR(EncBlob);
            
            u = (char*) (void*)ptrStr;
            p = (char*) (void*)ptrStr2;
            s = (char*) (void*)ptrStr3;
            b = (char*) (void*)ptrStr4;

            // Each input length is counted up to the first null character but capped at 64, so a
            // 100-character password is passed as 64.
            rslt = NativeMethods.PWProtectData(u, (int) NativeMethods.wcsnlen(u, 64), p, (int)NativeMethods.wcsnlen(p, 64), s, (int)NativeMethods.wcsnlen(s, 64), b, 1000);
            
            if (rslt > 0) {
                // The string constructor reads up to the first null character the native call left
                // in the buffer.
                EncBlob = new string(b);
            } else {
                EncBlob = "";
            }
            // ZeroFreeBSTR overwrites each buffer before releasing it, so the credentials are
            // cleared from unmanaged memory.
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptrStr);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptrStr2);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptrStr3);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptrStr4);
            return rslt;
        }
        
        /// <summary>
        /// 64-character placeholders give the native call buffers to write the username and
        /// password into, and the blob length passed is always 272. On failure, both outputs become
        /// "wrong".
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        public unsafe bool UnProtectDataPW(ref string username, ref string password, string Seed, string EncBlob) {
            bool success = true;
            bool rslt = false;

            char* u;
            char* p;
            char* s;
            char* b;
            
            System.IntPtr ptrstr1;
            System.IntPtr ptrstr2;
            System.IntPtr ptrstr3;
            System.IntPtr ptrstr4;
            
            uint len = 272;
            
            username = new string('1', 64);
            password = new string('2', 64);
            
            ptrstr1 = System.Runtime.InteropServices.Marshal.StringToBSTR(username) ;
            ptrstr2 = System.Runtime.InteropServices.Marshal.StringToBSTR(password) ;
            ptrstr3 = System.Runtime.InteropServices.Marshal.StringToBSTR(Seed) ;
            ptrstr4 = System.Runtime.InteropServices.Marshal.StringToBSTR(EncBlob);
            
            u = (char*) (void*)ptrstr1;
            p = (char*) (void*)ptrstr2;
            s = (char*) (void*)ptrstr3;
            b = (char*) (void*)ptrstr4;
            
            rslt = NativeMethods.PWUnProtectData(u, (int) NativeMethods.wcsnlen(u, 64),p, (int)NativeMethods.wcsnlen(p, 64), s, (int)NativeMethods.wcsnlen(s, 64),b,(int)len);
            if (rslt == success) {
                username = new string(u);
                password = new string(p);
            } else {
                password = "wrong";
                username = password;
            }
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptrstr1);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptrstr2);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptrstr3);
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptrstr4);
            
            return rslt;
        }

        /// <summary>
        /// Reads the credential saved by SaveProtectData from the file (a full path, or a bare name
        /// beside the program) and decrypts it; the file name is the seed. False when the file is
        /// missing or cannot be decrypted.
        /// </summary>
        public bool GetProtectData(ref string username, ref string password, string file) {
            string path = GetProtectDataPath(file);
            if (!System.IO.File.Exists(path)) {
                return false;
            }
            try {
                // Only the file name, not its folder, is the seed. Any exception from reading or
                // from the native call becomes false.
                return UnProtectDataPW(ref username, ref password, System.IO.Path.GetFileName(path), System.IO.File.ReadAllText(path));
            } catch (System.Exception) {
                return false;
            }
        }

        /// <summary>
        /// Encrypts the credential with the file name as seed and writes the blob to the file (a
        /// full path, or a bare name beside the program). False when nothing was saved.
        /// </summary>
        public bool SaveProtectData(string username, string password, string file) {
            string path = GetProtectDataPath(file);
            string blob = string.Empty;
            try {
                // A zero count from ProtectDataPW means there is no blob, so the file is not
                // written.
                if (ProtectDataPW(username, password, System.IO.Path.GetFileName(path), ref blob) == 0) {
                    return false;
                }
                System.IO.File.WriteAllText(path, blob);
                return true;
            } catch (System.Exception) {
                return false;
            }
        }

        /// <summary>
        /// A rooted path is kept as it is. A bare name such as cred.dat is joined to the program's
        /// base directory.
        /// </summary>
        private static string GetProtectDataPath(string file) {
            return System.IO.Path.IsPathRooted(file) ? file : System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, file);
        }
    }
}
