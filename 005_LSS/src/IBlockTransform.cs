/*
 * Contract for transforming byte blocks between buffers, with declared input and output block
 * sizes and a random number generator.
 */
using System.Security.Cryptography;

internal interface IBlockTransform
{
	int GetInputBlockSize();

	int GetOutputBlockSize();

	int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset, RandomNumberGenerator random);
}
