/*
 * Tests DownLoadAssetBundle against a local HttpListener that serves 100000 seeded random bytes
 * from an open-ended Range offset and pauses after the first half until release is set. The first
 * test stops a download at that pause, resumes it from the partial file, then checks that a third
 * run on the complete file ends with progress 1 and no further GET. The second test checks that
 * LoadModel picks the asset named like the file, not the first one listed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Xunit;

namespace dornebex
{
        public class DownLoadAssetBundleTests
        {
                byte[] data = new byte[100000];
                /// <summary>
                /// Each GET appends its Range header and a space, so the final check matches the
                /// exact request sequence.
                /// </summary>
                string ranges = "";
                //放行前服务器只发出前一半数据
                ManualResetEventSlim release = new ManualResetEventSlim();

                string Serve()
                {
                        new Random( 1 ).NextBytes( data );
                        // Binding port 0 lets the OS choose a free port, which is released again
                        // so the HttpListener prefix can use it.
                        TcpListener port = new TcpListener( IPAddress.Loopback, 0 );
                        port.Start();
                        string prefix = "http://127.0.0.1:" + ( ( IPEndPoint ) port.LocalEndpoint ).Port + "/";
                        port.Stop();
                        HttpListener listener = new HttpListener();
                        listener.Prefixes.Add( prefix );
                        listener.Start();
                        new Thread( () =>
                        {
                                // Requests are answered one at a time on this background thread,
                                // so a request waiting on release holds back later ones.
                                while ( true )
                                        Answer( listener.GetContext() );
                        } ) { IsBackground = true }.Start();
                        return prefix + "bundle";
                }

                void Answer( HttpListenerContext context )
                {
                        HttpListenerResponse response = context.Response;
                        string range = context.Request.Headers["Range"] ?? "bytes=0-";
                        // Only "bytes=N-" is parsed: "bytes=50000-" gives 50000, and a missing
                        // header counts as offset 0.
                        int offset = int.Parse( range.Substring( 6 ).TrimEnd( '-' ) );
                        // Requests that are not GET get only this length header and no body.
                        response.ContentLength64 = data.Length - offset;
                        // Write errors, as when the client leaves after Close, end this answer
                        // without ending the listener loop.
                        try
                        {
                                if ( context.Request.HttpMethod == "GET" )
                                {
                                        ranges += range + " ";
                                        response.StatusCode = 206;
                                        // Offset 0 writes bytes 0 to 49999 and then waits. Offset
                                        // 50000 writes nothing before the wait, which has already
                                        // been released, and then sends the rest.
                                        int half = Math.Max( offset, data.Length / 2 );
                                        response.OutputStream.Write( data, offset, half - offset );
                                        release.Wait();
                                        response.OutputStream.Write( data, half, data.Length - half );
                                }
                                response.Close();
                        }
                        catch
                        {
                        }
                }

                [Fact]
                public void DownLoad_StopsOnClose_ResumesThenEndsAtOnceWhenWhole()
                {
                        string url = Serve(), savePath = Path.GetTempFileName();
                        bool calledBack = false;
                        DownLoadAssetBundle stopped = new DownLoadAssetBundle();
                        stopped.DownLoad( url, savePath, () => calledBack = true );
                        // The private static worker thread is read by reflection so the test can
                        // wait for it to finish after Close.
                        Thread thread = typeof( DownLoadAssetBundle ).GetField( "thread", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null ) as Thread;
                        // Progress is exactly 0.5 once the first 50000 bytes arrive and the server
                        // blocks.
                        Assert.True( SpinWait.SpinUntil( () => DownLoadAssetBundle.progress == 0.5f, 10000 ) );
                        DownLoadAssetBundle.Close();
                        // Release comes after Close so the blocked server write can finish and the
                        // worker sees the stop rather than the rest of the data.
                        release.Set();
                        Assert.True( thread.Join( 10000 ) );
                        Assert.False( calledBack || stopped.isSuccessed );
                        Assert.Equal( data.Length / 2, new FileInfo( savePath ).Length );

                        DownLoadAssetBundle loader = new DownLoadAssetBundle();
                        ManualResetEventSlim done = new ManualResetEventSlim();
                        // This run should resume with "bytes=50000-" from the partial file.
                        loader.DownLoad( url, savePath, done.Set );
                        Assert.True( done.Wait( 10000 ) );
                        Assert.Equal( data, File.ReadAllBytes( savePath ) );
                        Assert.True( loader.isSuccessed );

                        done.Reset();
                        new DownLoadAssetBundle().DownLoad( url, savePath, done.Set );
                        Assert.True( done.Wait( 10000 ) );
                        Assert.Equal( 1, DownLoadAssetBundle.progress );
                        Assert.Equal( "bytes=0- bytes=50000- ", ranges );
                }

                [Fact]
                public void LoadModel_InstantiatesTheAssetNamedByTheFile()
                {
                        Directory.CreateDirectory( "Bundles" );
                        File.WriteAllLines( "Bundles/cube", new[] { "sphere", "cube" } );
                        Assert.Equal( "cube(Clone)", DownLoadAssetBundle.LoadModel( "Bundles/cube" ).name );
                        File.WriteAllLines( "sphere", new[] { "cube", "sphere" } );
                        Assert.Equal( "sphere(Clone)", DownLoadAssetBundle.LoadModel( "sphere" ).name );
                }
        }
}
