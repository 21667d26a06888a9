/*
 * Encrypts outgoing controller frames with AES after a key exchange. Initialize creates a random
 * key and IV, sends them to the controller, and sets SocketInit as the pending command.
 * HandleFrame then accepts the matching SocketInit reply and marks the session initialized.
 * SendData packs a buffer, and SendCryptedFrame wraps it with its size, checksum and compressed
 * data, encrypts the whole serialized frame and sends it as a CryptedAESFrame command. Every
 * encryption step depends on the aes field that Initialize sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using FenbeRa.LEDNET3;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using System.Diagnostics;

#pragma warning disable IDE1006 // 命名样式
#pragma warning restore IDE1006 // 命名样式
internal sealed class AesFrameEncryption : IFrameEncryption
{
    #pragma warning disable      IDE1006 // 命名样式

    /// <summary>
    /// Stays null until Initialize runs; while it is null, EncryptBuffer returns null and Encrypt
    /// reports false.
    /// </summary>
    private AesCryptoServiceProvider aes = null;
    #pragma warning restore      IDE1006 // 命名样式

    public AesFrameEncryption()
    {
    }

    public bool CheckReady(ControllerSession ctl)
    {
        return false;
    }

    public bool Initialize(ControllerSession ctl)
    {
        // A 16-byte key selects AES-128, and the 16-byte IV matches the AES block size.
        byte[] iv = new byte[16];
        byte[] key = new byte[16];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(key);
            rng.GetBytes(iv);
        }

        this.aes = new AesCryptoServiceProvider();
        this.aes.Key = key;
        this.aes.IV = iv;

        // The key is sent before SocketInit is marked pending, so the controller's reply is
        // matched by HandleFrame under a 2000 limit.
        ctl.GetKeySender().SendAESKey(ctl.GetSocket(), key, iv);
        ctl.SetPendingCommand((uint)LEC3Command.Commands.SocketInit, 2000);

        return true;
    }

    public void OnConnected(ControllerSession ctl)
    {
    }

    public bool HandleFrame(ControllerSession ctl, LEC3Command frame, byte[] buffer, Int32 len)
    {
        // Any other frame, or any frame when SocketInit is not pending, returns false and leaves
        // the session state unchanged.
        if (ctl.GetPendingCommand() == (UInt32)LEC3Command.Commands.SocketInit && frame.CmdType == (UInt32)LEC3Command.Commands.SocketInit)
        {
            Trace.WriteLine(EncodedStrings.Decode(-1032102992) + ctl.GetAddress().ToString());

            // The reply payload must be exactly two bytes, and byte 0 acts as a status: any
            // nonzero value throws, with that value appended to the message.
            if (frame.CmdData.Length != 2)
                throw new Exception(EncodedStrings.Decode(-1032103022));
            if(frame.CmdData[0] != 0)
                throw new Exception(EncodedStrings.Decode(-1032102934) + frame.CmdData[0].ToString());

            Trace.WriteLine(EncodedStrings.Decode(-1032102967) + ctl.GetAddress().ToString());

            ctl.MarkInitialized();

            return true;
        }

        return false;
    }

    public bool HandleFrames(ControllerSession ctl, List<LEC3Command> frame_list)
    {
        return false;
    }

    public bool SendCryptedFrame(ControllerSession ctl, byte[] out_buffer)
    {
        LEC3FrameStructs.LSS_CRYPTED_FRAME frame = new LEC3FrameStructs.LSS_CRYPTED_FRAME();
        // rawSize and checksum describe the uncompressed buffer and compressedSize the compressed
        // payload; the whole serialized frame, header fields included, is then encrypted.
        frame.rawSize = (System.UInt32)out_buffer.Length;
        frame.checksum = LEC3Utils.CountChecksum(out_buffer, frame.rawSize);
        frame.data = LEC3Utils.CompressFrame(out_buffer);
        frame.compressedSize = (System.UInt32)frame.data.Length;
        byte[] out_frame = frame.GetByteArray();
        byte[] encrypted_frame = this.EncryptBuffer(out_frame);

        return (LEC3FrameSender.SendCommand(ctl, LEC3Command.Commands.CryptedAESFrame, encrypted_frame));
    }

    public bool SendData(ControllerSession ctl, byte[] out_buffer)
    {
        ByteArray encrypted_data = LEC3FrameSender.PackData(out_buffer);
        return SendCryptedFrame(ctl, encrypted_data.ToArray());
    }

    public bool SendRawData(ControllerSession ctl, byte[] out_buffer)
    {
        return true;
    }

    public bool Encrypt(byte[] in_buffer, out byte[] out_buffer)
    {
        out_buffer = this.EncryptBuffer(in_buffer);
        return out_buffer != null;
    }

    public void Disconnect()
    {
    }

    private byte[] EncryptBuffer(byte[] in_buffer)
    {
        if (this.aes == null)
            return null;

        // Each call builds a fresh encryptor from the same key and IV. Disposing the CryptoStream
        // before ToArray writes the final padded block. With the provider's default CBC and PKCS7
        // padding, a 20-byte input becomes 32 bytes.
        ICryptoTransform encryptor = this.aes.CreateEncryptor(this.aes.Key, this.aes.IV);
        byte[] encrypted;

        using (var msEncrypt = new System.IO.MemoryStream())
        {
            using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            using (var swEncrypt = new System.IO.BinaryWriter(csEncrypt))
            {
                //Write all data to the stream.
                swEncrypt.Write(in_buffer);
            }

            encrypted = msEncrypt.ToArray();
        }

        return encrypted;
    }
}
