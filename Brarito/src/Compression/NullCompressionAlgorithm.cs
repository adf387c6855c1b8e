/*
 * Pass-through algorithm: the array methods hand back their input unchanged, and the stream
 * methods copy source to target as-is in 4096-byte chunks.
 */
using System.IO;

namespace Brarito.Compression
{
  internal class NullCompressionAlgorithm : CompressionAlgorithm
  {
    public override byte[] Compress(byte[] source)
    {
      // Returns the caller's own array, not a copy, so both references see later changes.
      return source;
    }
    public override byte[] Decompress(byte[] source)
    {
      return source;
    }
    public override void Compress( Stream source, Stream target )
    {
      var buffer = new byte[ 4096 ];
      var len = source.Read( buffer, 0, buffer.Length );
      // The loop ends when Read returns 0 at end of stream; neither stream is flushed, rewound or
      // closed.
      while ( len > 0 )
      {
        target.Write( buffer, 0, len );
        len = source.Read( buffer, 0, buffer.Length );
      }
    }
    public override void Decompress( Stream source, Stream target )
    {
      var buffer = new byte[ 4096 ];
      var len = source.Read( buffer, 0, buffer.Length );
      while ( len > 0 )
      {
        target.Write( buffer, 0, len );
        len = source.Read( buffer, 0, buffer.Length );
      }
    }
  }
}
