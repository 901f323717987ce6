/*
 * Wraps a path in a DirectoryInfo and uses it for files and directories alike. Constructors
 * resolve relative parts against the executable's directory, the working directory, or nothing.
 * Join builds new instances, and each query reads the file system again. A null dir stands for the
 * empty path, which ToString turns into "".
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace OddishClientLib
{
    public class OddishPath
    {
        /// <summary>
        /// Null means an empty path; ToString then returns "".
        /// </summary>
        private DirectoryInfo dir;
        private OddishPath() { }

        private OddishPath(DirectoryInfo dirInfo)
        {
            this.dir = dirInfo;
        }
        
        /// <summary>
        /// NoBaseDir, or any other value, leaves dir null, so a later Join uses its first segment
        /// unchanged.
        /// </summary>
        public OddishPath(BaseDirEnum baseDirEnum)
        {
            string workingDirectory = "";
            switch (baseDirEnum)
            {
                case BaseDirEnum.ExeDir:
                    workingDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    break;
                case BaseDirEnum.WorkDir:
                    workingDirectory = Environment.CurrentDirectory;
                    break;
            }

            if (!string.IsNullOrEmpty(workingDirectory))
            {
                this.dir = new DirectoryInfo(workingDirectory);
            }
        }

        /// <summary>
        /// With WorkDir and a working directory of C:\w, "a/b" becomes C:\w\a\b. With NoBaseDir a
        /// relative path still ends up absolute, because DirectoryInfo.FullName resolves it against
        /// the current directory.
        /// </summary>
        public OddishPath(string path, BaseDirEnum baseDirEnum = BaseDirEnum.NoBaseDir)
        {
            var joinedPath = new OddishPath(baseDirEnum).Join(path);
            this.dir = joinedPath.dir;
        }

        public OddishPath(BaseDirEnum baseDirEnum, params string[] paths)
        {
            var joinedPath = new OddishPath(baseDirEnum).Join(paths);
            this.dir = joinedPath.dir;
        }


        public static OddishPath ExeDir()
        {
            return new OddishPath(BaseDirEnum.ExeDir);
        }

        /// <summary>
        /// Location is the file path of the entry assembly, so this wraps a file, not a directory.
        /// </summary>
        public static OddishPath ExePath()
        {
            return new OddishPath(Assembly.GetEntryAssembly().Location, BaseDirEnum.NoBaseDir);
        }

        public static OddishPath WorkDir()
        {
            return new OddishPath(BaseDirEnum.WorkDir);
        }

        public override string ToString()
        {
            if (dir == null)
            {
                return "";
            }
                
            return dir.FullName;
        }

        /// <summary>
        /// Strips one trailing backslash and adds one only if asDir is true: "C:\a\" gives "C:\a",
        /// or "C:\a\" with asDir.
        /// </summary>
        public string ToString(bool asDir)
        {
            var result = this.ToString();
            if (result.EndsWith(@"\"))
            {
                result = result.Substring(0, result.Length - 1);
            }

            if (asDir)
            {
                result += @"\";
            }

            return result;
        }


        public OddishPath Join(params string[] paths)
        {
            if (paths.Length == 0)
            {
                // With no segments, the same instance is returned rather than a copy.
                return this;
            }
            // Joining "/x" onto C:\w gives C:\w\x. The first segment keeps its leading backslash
            // only when there is no base.
            var protectedPaths = paths
                .Select(path => path.Replace('/', '\\'))
                .Select((path, i) => (0 == i && null == this.dir) ? path : path.TrimStart('\\')) //Combine 메서드가 앞 경로를 무시하지 않도록 선행 역슬래시 제거
                .ToArray();
            return new OddishPath(new DirectoryInfo(Path.Combine(this.ToString(), Path.Combine(protectedPaths))));
        }

        public bool IsExist()
        {
            return this.IsDir() || this.IsFile();
        }

        public bool IsDir()
        {
            return System.IO.Directory.Exists(this.ToString());
        }

        public bool IsFile()
        {
            return System.IO.File.Exists(this.ToString());
        }

        public OddishPath Dir()
        {
            return new OddishPath(Path.GetDirectoryName(this.ToString()), BaseDirEnum.NoBaseDir);
        }

        public string Filename()
        {
            return Path.GetFileName(this.ToString());
        }
        
        public string Extension()
        {
            return Path.GetExtension(this.ToString());
        }

        /// <summary>
        /// For a root directory DirectoryInfo.Parent is null, and the result is the empty path.
        /// </summary>
        public OddishPath Parent()
        {
            return new OddishPath(dir.Parent);
        }

        /// <summary>
        /// A path that exists as neither file nor directory is created as a directory under that
        /// name.
        /// </summary>
        public void CreateDir()
        {
            var path = (this.IsFile()) ? this.Dir().ToString() : this.ToString();
            System.IO.Directory.CreateDirectory(path);
        }

        public void Delete()
        {
            if (this.IsFile())
            {
                System.IO.File.Delete(this.ToString());
                return;
            }
            
            if (this.IsDir())
            {
                // Without the recursive flag, Directory.Delete removes only an empty directory and
                // throws IOException otherwise.
                System.IO.Directory.Delete(this.ToString());
            }
        }
        
        public void MoveTo(OddishPath dest)
        {
            System.IO.File.Move(this.ToString(), dest.ToString());
        }

        public void CopyTo(OddishPath dest, bool isOverwrite = false)
        {
            System.IO.File.Copy(this.ToString(), dest.ToString(), isOverwrite);
        }

        public void Replace(OddishPath dest)
        {
            // File.Move fails when the target exists, so an existing target file is deleted first.
            if (dest.IsFile())
            {
                dest.Delete();
            }
            this.MoveTo(dest);
        }

        /**
         * 기준 디렉토리를 기준으로 패턴에 맞는 파일을 찾음.  
         */
        public OddishPath[] SearchFiles(string searchPattern, bool includeSubDirectory = false)
        {
            var searchOption = (includeSubDirectory) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            // A missing or file path gives an empty array instead of the exception
            // Directory.GetFiles would throw.
            if (!this.IsDir())
            {
                return new OddishPath[] { };
            }

            return Directory.GetFiles(this.ToString(), searchPattern, searchOption)
                .Select(e => new OddishPath(e, BaseDirEnum.NoBaseDir))
                .ToArray();
        }

        public static OddishPath GetTempPath()
        {
            return new OddishPath(Path.GetTempPath(), BaseDirEnum.NoBaseDir);
        }
    }
}
