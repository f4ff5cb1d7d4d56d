/*
 * Path helpers: toSafePath turns forward slashes into backslashes, and toLocalPath returns its
 * input unchanged.
 */
using System;

namespace MotionBuilderBatcher
{
    class fileutils
    {

        static public string toLocalPath(string filename)
        {
            return filename;
        }
        
        static public string toSafePath(string filename)
        {
            string tmp = filename.Replace("//", "\\");
            return tmp.Replace("/", "\\");
        }
    }
}
