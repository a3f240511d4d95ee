/*
 * Stand-in for Windows' typeperf.exe (built by the bench into its bin folder, so that the process
 * is named typeperf): for the processor counter it prints typeperf's CSV header, then one row a
 * second with the machine's CPU use, computed from /proc/stat.
 */
#include <stdio.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

static int read_cpu(unsigned long long *busy, unsigned long long *total)
{
    unsigned long long v[8] = {0};
    FILE *f = fopen("/proc/stat", "r");
    if (!f) return 0;
    int n = fscanf(f, "cpu %llu %llu %llu %llu %llu %llu %llu %llu", &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6], &v[7]);
    fclose(f);
    if (n < 4) return 0;
    *total = 0;
    for (int i = 0; i < 8; i++) *total += v[i];
    *busy = *total - v[3] - v[4]; /* less idle and iowait */
    return 1;
}

int main(int argc, char **argv)
{
    char host[256] = "localhost";
    gethostname(host, sizeof host);
    printf("\n\"(PDH-CSV 4.0)\",\"\\\\%s%s\"\n", host, argc > 1 ? argv[1] : "\\Processor Information(_Total)\\% Processor Utility");
    fflush(stdout);
    unsigned long long busy0, total0, busy1, total1;
    if (!read_cpu(&busy0, &total0)) return 1;
    for (;;) {
        sleep(1);
        if (!read_cpu(&busy1, &total1)) return 1;
        double use = total1 > total0 ? 100.0 * (busy1 - busy0) / (total1 - total0) : 0;
        busy0 = busy1;
        total0 = total1;
        struct timeval tv;
        gettimeofday(&tv, NULL);
        char stamp[64];
        strftime(stamp, sizeof stamp, "%m/%d/%Y %H:%M:%S", localtime(&tv.tv_sec));
        printf("\"%s.%03ld\",\"%.6f\"\n", stamp, (long)(tv.tv_usec / 1000), use);
        if (fflush(stdout) != 0) return 0;
    }
}
