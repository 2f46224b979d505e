/*
 * Holds only two constants: a compression level and a native library name.
 */
using UnityEngine;

public class DraranorCompression {
	const int COMPRESSION_LEVEL = 20;
	const string libName = "zstdlib";
}
