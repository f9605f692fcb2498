/*
 * Implements ICrypto with an RSAx engine built from a key string, working in fixed-size RSA
 * blocks. Encryption cuts the input into rsax.MaxLength-byte chunks and puts each result in an
 * OctetsInModulus-sized slot. Decryption reverses this and trims the short last chunk, and the
 * string variants add UTF-8 and Base64 conversion. Whether the private or public key half is used
 * depends on whether the parsed key has private parts. Dispose releases the engine.
 */
using PRIRONOR.RSA;
using PRIRONOR.Util;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PRIRONOR.Shared
{
  public class CryptoRSA : ICrypto, ICloneable, IDisposable // IDisposable because contains rsax
  {
    private RSAxParameters rsaxParam = null;

    private RSAx rsax = null;

    /// <summary>
    /// Clone rebuilds the engine from this string. The public CryptKey property is a separate
    /// value.
    /// </summary>
    private string cryptKey = null;   // private only so it doesn't get serialized.

    public CryptoRSA(string CryptKey)
    {
      cryptKey = CryptKey;
      rsaxParam = RSAxParametersLock.Create(cryptKey, 1024);
      rsax = new RSAx(rsaxParam);
      rsax.UseCRTForPublicDecryption = true;
      rsax.RSAxHashAlgorithm = RSAxParameters.RSAxHashAlgorithm.MD5;

    }

    #region ICrypto properties
    public string Salt { get; set; }

    public string CryptKey { get; set; }

    /// <summary>
    /// Returns true for any key.
    /// </summary>
    public bool IsCryptKeySet					// True if some type of valid crypt key
    {
      get { return true; }
    }

    public bool IsPrivate								// True if private key (full RSAxParam)
    {
      get { return rsaxParam.Has_PRIVATE_Info; }
    }

    public string CryptType							// Text identifying type of crypt
    {
      get 
      { 
        if (rsaxParam.Has_PRIVATE_Info)
        {
          return "RSA-PRIVATE";
        }
        else
        {
          return "RSA-PUBLIC";
        }
      }
    }
    #endregion

    /// <summary>
    /// Builds a new engine from the stored key string instead of sharing rsax, so each copy is
    /// disposed on its own. Salt and CryptKey are not copied.
    /// </summary>
    public object Clone()
    {
      CryptoRSA c = null;
      c = new CryptoRSA(cryptKey);
      return c;
    }

    public byte[] EncryptStr2Bin( string plainText )
    {
      return EncryptBin2Bin( Encoding.UTF8.GetBytes( plainText ) );
    }

    public string EncryptStr2Str( string plainText )
    {
      string ret = null;
      byte[] b = EncryptStr2Bin( plainText );
      // Empty input gives no blocks and an empty array, so the result is null rather than an empty
      // Base64 string.
      if ( b != null && b.Length > 0 )
      {
        ret = Convert.ToBase64String( b );
      }
      return ret;
    }

    public byte[] EncryptBin2Bin( byte[] plainData )    // Encrypt a byte array, with padding to make multiple blocks.
    {
      // With a MaxLength of 100 and a 128-octet modulus, 250 input bytes give (250 + 99) / 100 = 3
      // chunks of 100, 100 and 50 bytes, and a 384-byte result.
      int clearBlockSize = rsax.MaxLength;
      int cryptBlockSize = rsaxParam.OctetsInModulus;
      int nBlocks = (plainData.Length + clearBlockSize - 1) / clearBlockSize;
      int resultLength = nBlocks * cryptBlockSize;
      byte[] result = new byte[resultLength];

      int dataLength = plainData.Length;
      bool usePrivate = rsaxParam.Has_PRIVATE_Info;
      // Each iteration touches only its own ranges of plainData and result, so the output order
      // follows i rather than completion order.
      Parallel.For(0, nBlocks,
         i =>
         {
           int blockDataLength = Math.Min( dataLength - i * clearBlockSize, clearBlockSize);
           byte[] block = new byte[blockDataLength];
           Buffer.BlockCopy( plainData, i * clearBlockSize, block, 0, blockDataLength );
           byte[] crypted = rsax.Encrypt( block, usePrivate, true );
           Buffer.BlockCopy( crypted, 0, result, i * cryptBlockSize, crypted.Length );
         }
      );

      return result;
    }

    public string EncryptBin2Str( byte[] plainData )
    {
      string ret = null;
      byte[] b = EncryptBin2Bin( plainData );
      if ( b != null && b.Length > 0 )
      {
        ret = Convert.ToBase64String( b );
      }
      return ret;
    }

    public string DecryptBin2Str( byte[] cipherData )
    {
      string ret = null;
      // An empty decryption result gives null rather than an empty string.
      byte[] b = DecryptBin2Bin( cipherData );
      if ( b != null && b.Length > 0 )
      {
        ret = b.ToStringUTF8();
      }
      return ret;
    }

    public string DecryptStr2Str( string cipherText )
    {
      // Null and empty text both raise ArgumentNullException with this method as Source;
      // DecryptStr2Bin applies the same rule.
      if ( string.IsNullOrEmpty( cipherText ) )
      {
        var ex = new ArgumentNullException( "cipherText" );
        ex.Source = "CryptoRSA.DecryptStr2Str";
        throw ex;
      }
      return DecryptBin2Str( Convert.FromBase64String( cipherText ) );
    }

    public byte[] DecryptBin2Bin( byte[] cipherData )
    {
      int clearBlockSize = rsax.MaxLength;
      int cryptBlockSize = rsaxParam.OctetsInModulus;
      // Integer division ignores any trailing bytes past the last whole modulus-sized block.
      int nBlocks = cipherData.Length/cryptBlockSize;
      int resultLength = nBlocks * clearBlockSize;
      byte[] result = new byte[resultLength];

      bool usePrivate = rsaxParam.Has_PRIVATE_Info;
      // Stays at a full block size unless a decrypted block comes back shorter; that block's
      // length is then kept for the trim below.
      int lastBlockSize = clearBlockSize;
      Parallel.For(0, nBlocks,
         i =>
         {
           byte[] block = new byte[cryptBlockSize];
           Buffer.BlockCopy( cipherData, i * cryptBlockSize, block, 0, cryptBlockSize);
           byte[] plain = rsax.Decrypt(block, usePrivate, true);
           Buffer.BlockCopy( plain, 0, result, i * clearBlockSize, plain.Length );
           if ( plain.Length < clearBlockSize )
           {
             lastBlockSize = plain.Length;
           }
         }
      );

      if (lastBlockSize < clearBlockSize)   // last block padded. Get rid of the padding
      {
        // Continuing the encryption example, 3 blocks whose last decrypts to 50 bytes give 2·100 +
        // 50 = 250 bytes, the original length.
        int rl = (nBlocks-1)*clearBlockSize + lastBlockSize;
        byte[] newResult = new byte[rl];
        Buffer.BlockCopy( result, 0, newResult, 0, rl);
        return newResult;
      }
      else
      {
        return result;
      }
    }

    public byte[] DecryptStr2Bin( string cipherText )
    {
      if ( string.IsNullOrEmpty( cipherText ) )
      {
        var ex = new ArgumentNullException( "cipherText" );
        ex.Source = "CryptoRSA.DecryptStr2Bin";
        throw ex;
      }
      return DecryptBin2Bin( Convert.FromBase64String( cipherText ) );
    }


    #region IDisposable Support
    private bool disposedValue = false; // To detect redundant calls

    /// <summary>
    /// Only the first call acts. With disposing true it disposes rsax, and either way it marks the
    /// object as disposed.
    /// </summary>
    protected virtual void Dispose( bool disposing )
    {
      if ( !disposedValue )
      {
        if ( disposing )
        {
          if ( rsax != null )
          {
            rsax.Dispose();
          }
        }
        disposedValue = true;
      }
    }

    public void Dispose()
    {
      Dispose( true );
    }
    #endregion
  }
}
