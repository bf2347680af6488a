// Stand-in for the Unity engine, not rebuilt here: only what src/ calls.
// A bundle file here is a text file listing its asset names, one a line.
using System;
using System.IO;

namespace UnityEngine
{
        public class Object
        {
                public string name { get; set; }

                public static T Instantiate<T>( T original ) where T : Object
                {
                        T clone = ( T ) original.MemberwiseClone();
                        clone.name = original.name + "(Clone)";
                        return clone;
                }
        }

        public class GameObject : Object
        {
        }

        public class MonoBehaviour : Object
        {
        }

        public class AssetBundle
        {
                string[] assetNames;

                public static AssetBundle LoadFromFile( string path )
                {
                        return new AssetBundle { assetNames = File.ReadAllLines( path ) };
                }

                public Object LoadAsset( string name )
                {
                        if ( Array.IndexOf( assetNames, name ) < 0 )
                                return null;
                        return new GameObject { name = name };
                }

                public void Unload( bool unloadAllLoadedObjects )
                {
                        assetNames = null;
                }
        }
}
