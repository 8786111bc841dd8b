/* Stand-in for the native DeCryptDll.dll / DeCryptDll64.dll that the server program initialises.
   Initialize does nothing and decodes nothing; it only lets the program's start run. */
void Initialize(void)
{
}
