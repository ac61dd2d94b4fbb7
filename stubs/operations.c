/*
 * Stand-in for the native operations library that Main.OperationsWrapper imports (64-bit members
 * only), mapped to these names by stubs/mono.config. Write keeps a zlib (gzip) copy of a file under
 * <directory>/sc, at the file's path relative to the directory; Delete removes that copy.
 */
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <zlib.h>

typedef struct
{
	char *directory;
	int quality;
} Operations;

/* Text as Main.GetBytesForString makes it: UTF-16LE ending in two zero bytes. */
static char *GetString(unsigned char *pText)
{
	size_t length = 0;
	while (pText[length] != 0 || pText[length + 1] != 0)
	{
		length += 2;
	}

	size_t size = length * 2 + 1;
	char *text = calloc(1, size);
	char *in = (char *)pText;
	char *out = text;
	size_t outLength = size - 1;
	iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
	iconv(converter, &in, &length, &out, &outLength);
	iconv_close(converter);

	return text;
}

/* <directory>/sc/<the file's path relative to directory> */
static char *GetCopyPath(Operations *operations, unsigned char *pFileName)
{
	char *fileName = GetString(pFileName);
	size_t directoryLength = strlen(operations->directory);
	char *relative = fileName;
	if (strncmp(fileName, operations->directory, directoryLength) == 0)
	{
		relative += directoryLength;
	}
	while (*relative == '/')
	{
		++relative;
	}

	char *copyPath = malloc(directoryLength + strlen(relative) + 5);
	sprintf(copyPath, "%s/sc/%s", operations->directory, relative);
	free(fileName);

	return copyPath;
}

void *OperationsCreate(unsigned char *pDirectory, int quality)
{
	Operations *operations = calloc(1, sizeof(Operations));
	operations->directory = GetString(pDirectory);
	operations->quality = quality;

	return operations;
}

void OperationsDelete(Operations *operations, unsigned char *pFileName)
{
	char *copyPath = GetCopyPath(operations, pFileName);
	unlink(copyPath);
	free(copyPath);
}

void OperationsDestroy(Operations *operations)
{
	free(operations->directory);
	free(operations);
}

/* Only Disk is ever asked for. A quality of 0 to 9 is zlib's level; any other keeps its default. */
void OperationsWrite(Operations *operations, unsigned char *pFileName, unsigned char writeDestination)
{
	char *fileName = GetString(pFileName);
	char *copyPath = GetCopyPath(operations, pFileName);
	FILE *file = fopen(fileName, "rb");

	if (file != NULL)
	{
		for (char *separator = strchr(copyPath + 1, '/'); separator != NULL; separator = strchr(separator + 1, '/'))
		{
			*separator = 0;
			mkdir(copyPath, 0755);
			*separator = '/';
		}

		char mode[4] = "wb";
		if (operations->quality >= 0 && operations->quality <= 9)
		{
			mode[2] = (char)('0' + operations->quality);
		}

		gzFile copy = gzopen(copyPath, mode);
		if (copy != NULL)
		{
			char buffer[65536];
			size_t count;
			while ((count = fread(buffer, 1, sizeof(buffer), file)) > 0)
			{
				gzwrite(copy, buffer, (unsigned int)count);
			}
			gzclose(copy);
		}
		fclose(file);
	}

	free(copyPath);
	free(fileName);
}
