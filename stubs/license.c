/*
 * Stand-in for the native licence library that Main.LicenseWrapper imports (64-bit members only),
 * mapped to these names by stubs/mono.config. It makes and accepts no key: CheckLicense always
 * refuses, records the check (time now, one more failure) and asks for the settings to be written.
 */
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef struct
{
	unsigned char *instanceKey;
	unsigned int instanceKeyLength;
	unsigned long long licenseCheckTime;
	unsigned int licenseCheckFailures;
	unsigned int writeConfig;
} License;

void *LicenseCreate(unsigned char *pProductKey, unsigned int productKeyLength, unsigned char *pInstanceKey, unsigned int instanceKeyLength, unsigned long long licenseCheckTime, unsigned int licenseCheckFailures, unsigned char *pPath, unsigned int pathLength)
{
	License *license = calloc(1, sizeof(License));

	license->instanceKey = malloc(instanceKeyLength + 1);
	if (instanceKeyLength > 0)
	{
		memcpy(license->instanceKey, pInstanceKey, instanceKeyLength);
	}
	license->instanceKeyLength = instanceKeyLength;
	license->licenseCheckTime = licenseCheckTime;
	license->licenseCheckFailures = licenseCheckFailures;

	return license;
}

unsigned int LicenseCheckLicense(License *license)
{
	license->licenseCheckTime = (unsigned long long)time(NULL);
	license->licenseCheckFailures += 1;
	license->writeConfig = 1;

	return 0;
}

void LicenseDestroy(License *license)
{
	free(license->instanceKey);
	free(license);
}

void LicenseGetInstanceKey(License *license, unsigned char *pInstanceKey)
{
	memcpy(pInstanceKey, license->instanceKey, license->instanceKeyLength);
}

unsigned long long LicenseGetInstanceKeyLength(License *license)
{
	return license->instanceKeyLength;
}

unsigned int LicenseGetLicenseCheckFailures(License *license)
{
	return license->licenseCheckFailures;
}

unsigned long long LicenseGetLicenseCheckTime(License *license)
{
	return license->licenseCheckTime;
}

unsigned int LicenseGetWriteConfig(License *license)
{
	return license->writeConfig;
}
