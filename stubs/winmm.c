/* Stand-in for Windows' winmm.dll, a sound device that is not rebuilt: mciSendString for exactly
   the commands that SolriTo.PinballEngine's SoundPlayer sends (open, play, status mode, stop, close).
   It plays nothing: it keeps each alias's file and mode, and writes each command it gets to standard
   error. A WAV file played without repeat is stopped once its length, from its header, has passed.
   Built by SolriTo.PinballEngine/SolriTo.PinballEngine.csproj as libwinmm.so, which Mono finds by name. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define MCIERR_UNRECOGNIZED_COMMAND 261
#define MCIERR_INVALID_DEVICE_NAME 263
#define MCIERR_FILE_NOT_FOUND 275

struct sound {
	char alias[64];
	char file[1024];
	double length;
	int playing;
	int repeat;
	double started;
	struct sound *next;
};

static struct sound *sounds = NULL;

static double seconds(void)
{
	struct timespec now;

	clock_gettime(CLOCK_MONOTONIC, &now);
	return now.tv_sec + now.tv_nsec / 1e9;
}

static unsigned int little_endian(const unsigned char *bytes)
{
	return bytes[0] | bytes[1] << 8 | bytes[2] << 16 | (unsigned int)bytes[3] << 24;
}

/* The length in seconds of a RIFF WAVE file: its data chunk's size over its byte rate; 0 for another file. */
static double wave_length(FILE *file)
{
	unsigned char header[12], chunk[8], format[12];
	unsigned int byte_rate = 0;

	if (fread(header, 1, 12, file) != 12 || memcmp(header, "RIFF", 4) || memcmp(header + 8, "WAVE", 4))
		return 0;
	while (fread(chunk, 1, 8, file) == 8) {
		unsigned int size = little_endian(chunk + 4);

		if (!memcmp(chunk, "data", 4))
			return byte_rate ? (double)size / byte_rate : 0;
		if (!memcmp(chunk, "fmt ", 4) && size >= 12) {
			if (fread(format, 1, 12, file) != 12)
				return 0;
			byte_rate = little_endian(format + 8);
			size -= 12;
		}
		fseek(file, size + (size & 1), SEEK_CUR);
	}
	return 0;
}

static struct sound **find(const char *alias)
{
	struct sound **sound = &sounds;

	while (*sound && strcmp((*sound)->alias, alias))
		sound = &(*sound)->next;
	return sound;
}

int mciSendString(const char *command, char *answer, int size, void *callback)
{
	char verb[16], alias[64], file[1024];
	struct sound **found, *sound;
	const char *alias_part;
	FILE *opened;

	fprintf(stderr, "winmm: %s\n", command);
	if (sscanf(command, "%15s", verb) != 1)
		return MCIERR_UNRECOGNIZED_COMMAND;

	if (!strcmp(verb, "open")) {
		alias_part = strstr(command, " alias ");
		if (sscanf(command, "open \"%1023[^\"]\"", file) != 1 || !alias_part || sscanf(alias_part, " alias %63s", alias) != 1)
			return MCIERR_UNRECOGNIZED_COMMAND;
		if (!(opened = fopen(file, "rb")))
			return MCIERR_FILE_NOT_FOUND;
		sound = calloc(1, sizeof *sound);
		strcpy(sound->alias, alias);
		strcpy(sound->file, file);
		sound->length = wave_length(opened);
		fclose(opened);
		sound->next = sounds;
		sounds = sound;
		return 0;
	}

	if (sscanf(command, "%*s %63s", alias) != 1 || !*(found = find(alias)))
		return MCIERR_INVALID_DEVICE_NAME;
	sound = *found;

	if (!strcmp(verb, "play")) {
		sound->playing = 1;
		sound->repeat = strstr(command, " repeat") != NULL;
		sound->started = seconds();
	} else if (!strcmp(verb, "status")) {
		if (sound->playing && !sound->repeat && seconds() - sound->started >= sound->length)
			sound->playing = 0;
		if (answer && size > 0)
			snprintf(answer, size, "%s", sound->playing ? "playing" : "stopped");
	} else if (!strcmp(verb, "stop")) {
		sound->playing = 0;
	} else if (!strcmp(verb, "close")) {
		*found = sound->next;
		free(sound);
	} else
		return MCIERR_UNRECOGNIZED_COMMAND;
	return 0;
}
