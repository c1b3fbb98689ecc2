/*
 * A two-way byte transform that protects data before it is written to a file store.
 */
namespace Cyvira.Infrastructure.Encryption
{
    public interface IEncryptor
    {
        byte[] Encrypt(byte[] toEncrypt);
        byte[] Decrypt(byte[] toDecrypt);
    }
}
