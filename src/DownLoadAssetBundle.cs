/*
 * Downloads a file over HTTP on a background thread and can load a GameObject from an asset bundle
 * saved on disk. The download resumes from however many bytes the save path already holds.
 * GetLength fetches the total size with a HEAD request, and the worker appends the remaining range
 * until the stream ends or Close sets the stop flag. The stop flag, progress and thread are
 * static, so every instance shares them and callers poll progress.
 */
using UnityEngine;

using System;
using System.IO;
using System.Threading;
using System.Net;


namespace dornebex
{
        public partial class DownLoadAssetBundle
        {
                static bool isStop;
                static Thread thread;
                public static float progress { get; private set; }
                public bool isSuccessed { get; private set; }
                public void DownLoad( string url, string savePath, Action callBack = null )
                {
                        isStop = false;
                        progress = 0;
                        thread = new Thread( () =>
                        {
                                using FileStream fs = new FileStream( savePath, FileMode.OpenOrCreate, FileAccess.Write );

                                //当前数据的断点
                                long cLength = fs.Length;

                                //总数据的大小
                                long lLength = GetLength( url );

                                // If the local file is already at least the server's size, nothing
                                // is fetched and progress is set to 1.
                                if ( cLength < lLength )
                                {
                                        fs.Seek( cLength, SeekOrigin.Begin );
                                        HttpWebRequest http = WebRequest.Create( url ) as HttpWebRequest;
                                        // The Range header asks for bytes from cLength to the end,
                                        // so with 300 of 1000 bytes saved, only 700 arrive and are
                                        // written after the seek.
                                        http.AddRange( cLength );
                                        using Stream stream = http.GetResponse().GetResponseStream();

                                        byte[] b = new byte[1024];
                                        int i = stream.Read( b, 0, b.Length );
                                        while ( i > 0 )
                                        {
                                                // The flag is checked after each read, so a stop
                                                // drops the chunk just read and keeps what was
                                                // written; a later DownLoad resumes from there.
                                                if ( isStop )
                                                        break;
                                                fs.Write( b, 0, i );
                                                cLength += i;
                                                // The byte count is cast to float before dividing,
                                                // so 512 of 2048 gives 0.25 rather than integer 0.
                                                progress = ( float ) cLength / lLength;
                                                i = stream.Read( b, 0, b.Length );
                                        }
                                        stream.Close();
                                        stream.Dispose();
                                }
                                else
                                {
                                        progress = 1;
                                }
                                fs.Close();
                                fs.Dispose();

                                // Success and the callback require progress to be exactly 1,
                                // reached when cLength equals lLength; the callback runs on the
                                // worker thread.
                                if ( progress == 1 )
                                {
                                        isSuccessed = true;
                                        if ( callBack != null )
                                        {
                                                callBack();
                                        }
                                }
                        } );
                        // A background thread does not keep the process alive when the application
                        // exits.
                        thread.IsBackground = true;
                        thread.Start();
                }

                static long GetLength( string url )
                {
                        HttpWebRequest http = WebRequest.Create( url ) as HttpWebRequest;
                        http.Method = "HEAD";
                        using ( WebResponse response = http.GetResponse() )
                        {
                                return response.ContentLength;
                        }
                }

                public static void Close()
                {
                        isStop = true;
                }
                public static GameObject LoadModel( string path )
                {
                        string assetName = FilePath_LastFileName( path );
                        AssetBundle bundle = AssetBundle.LoadFromFile( path );
                        GameObject obj = MonoBehaviour.Instantiate( bundle.LoadAsset( assetName ) as GameObject );
                        // Unloading with false frees the bundle but keeps the instantiated object
                        // and its loaded assets.
                        bundle.Unload( false );
                        return obj;
                }
                /// <summary>
                /// Collects characters backwards from the end up to the last '/', then reverses
                /// them. For "a/b/cube" it builds "ebuc" and returns "cube", and with no '/' it
                /// returns the whole path.
                /// </summary>
                public static string FilePath_LastFileName( string path )
                {
                        string name = "";
                        for ( int i = path.Length - 1; i >= 0; i-- )
                        {
                                if ( path[i].Equals( '/' ) )
                                {
                                        break;
                                }
                                name += path[i].ToString();
                        }
                        string fileName = "";
                        for ( int i = name.Length - 1; i >= 0; i-- )
                        {
                                fileName += name[i].ToString();
                        }
                        return fileName;
                }
        }


}
