/*
 * Pairs a path with an Int64 duration, both fixed at construction, and gives them value equality
 * so instances compare and hash by content.
 */
using System;

namespace TalviTec.MediaDEPO.Author.ProjectDataManager
{
    public class VideoInfo
    {
        private Int64 _duration;
        private String _path;

        public VideoInfo(String path, Int64 duration)
        {
            _path = path;
            _duration = duration;
        }

        public String Path
        {
            get
            {
                return _path;
            }
        }

        public Int64 Duration
        {
            get
            {
                return _duration;
            }
        }

        public override int GetHashCode()
        {
            // Hashes the path text joined to the duration digits. ("a1",23) and ("a12",3)
            // therefore get the same hash, and Equals still tells them apart.
            return (this.Path + this.Duration.ToString()).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a plain VideoInfo.
            if ((obj == null) || (obj.GetType() != this.GetType()))
            {
                return false;
            }

            VideoInfo comp = (VideoInfo)obj;

            return ((this.Path == comp.Path) && (this.Duration == comp.Duration));
        }
    }
}
