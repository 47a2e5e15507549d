/* Stand-in for the Windows winmm function that the program calls (the Windows API is the host's, which this
   machine lacks): the media control interface has no device here, so mciSendString plays nothing and answers
   MCIERR_DEVICE_NOT_INSTALLED (MCIERR_BASE + 50), leaving an empty return string. */
#define API __attribute__((visibility("default")))

API int mciSendString(const char *command, char *returned, int size, void *callback)
{
    (void)command; (void)callback;
    if (returned && size > 0) returned[0] = 0;
    return 256 + 50;
}
