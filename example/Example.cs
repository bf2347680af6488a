/*
 * Downloads args[0] to args[1], printing progress every 100 ms until the callback sets the event,
 * then prints the loaded model's name.
 */
#:project ../src
using System;
using System.Threading;
using dornebex;

ManualResetEventSlim done = new ManualResetEventSlim();
new DownLoadAssetBundle().DownLoad( args[0], args[1], done.Set );
while ( !done.Wait( 100 ) )
        Console.WriteLine( "progress: " + DownLoadAssetBundle.progress );
Console.WriteLine( "progress: " + DownLoadAssetBundle.progress );
Console.WriteLine( DownLoadAssetBundle.LoadModel( args[1] ).name );
