/*
 * Stand-in for the native hidapi library, built as libhidapi.so. It is not hidapi and drives no
 * hardware: it answers as the boards would, for machines with no board attached.
 *
 * Boards come from hid-boards.txt in the current directory, read again at each enumeration, read
 * and write, one line a board:
 *   path serial model output-bytes input-bytes reset-seconds sequence
 * with the state bytes in hex ('-' for none), reset seconds 0 for no timeout and sequence 0 or 1.
 * A read gives the output bytes, the input bytes, the reset seconds and a flags byte (bit 0 timeout
 * active, bit 1 timeout triggered, bit 2 sequence active). Writing {0x00, 0x01} pings the board.
 * A board with a timeout that goes longer than its reset seconds without a ping since it was opened
 * or last pinged switches its outputs off and stays triggered.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <wchar.h>

struct hid_device_info {
    char *path;
    unsigned short vendor_id;
    unsigned short product_id;
    wchar_t *serial_number;
    unsigned short release_number;
    wchar_t *manufacturer_string;
    wchar_t *product_string;
    unsigned short usage_page;
    unsigned short usage;
    int interface_number;
    struct hid_device_info *next;
};

typedef struct {
    char path[256];
    double last_ping;
    int triggered;
} hid_device;

struct board {
    char path[256];
    char serial[128];
    int model;
    unsigned char outputs[32];
    int output_count;
    unsigned char inputs[32];
    int input_count;
    int reset_seconds;
    int sequence;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* Hex digits to bytes; "-" gives none. */
static int parse_hex(const char *hex, unsigned char *bytes)
{
    int count = 0;
    if (strcmp(hex, "-") == 0)
        return 0;
    for (; hex[0] && hex[1] && count < 32; hex += 2)
        sscanf(hex, "%2hhx", &bytes[count++]);
    return count;
}

/* Reads the next board of the file; returns 0 at its end. */
static int next_board(FILE *file, struct board *board)
{
    char line[512], outputs[80], inputs[80];
    while (fgets(line, sizeof line, file)) {
        if (sscanf(line, "%255s %127s %d %79s %79s %d %d", board->path, board->serial, &board->model,
                   outputs, inputs, &board->reset_seconds, &board->sequence) == 7) {
            board->output_count = parse_hex(outputs, board->outputs);
            board->input_count = parse_hex(inputs, board->inputs);
            return 1;
        }
    }
    return 0;
}

static int find_board(const char *path, struct board *board)
{
    int found = 0;
    FILE *file = fopen("hid-boards.txt", "r");
    if (!file)
        return 0;
    while (!found && next_board(file, board))
        found = strcmp(board->path, path) == 0;
    fclose(file);
    return found;
}

static void check_timeout(hid_device *device, const struct board *board)
{
    if (board->reset_seconds > 0 && now() - device->last_ping > board->reset_seconds)
        device->triggered = 1;
}

static wchar_t *wide(const char *text)
{
    size_t length = strlen(text) + 1;
    wchar_t *result = malloc(length * sizeof(wchar_t));
    mbstowcs(result, text, length);
    return result;
}

int hid_init(void) { return 0; }

int hid_exit(void) { return 0; }

struct hid_device_info *hid_enumerate(unsigned short vendor_id, unsigned short product_id)
{
    struct hid_device_info *first = NULL, **last = &first;
    struct board board;
    char product[64];
    FILE *file = fopen("hid-boards.txt", "r");
    if (!file)
        return NULL;
    while (next_board(file, &board)) {
        struct hid_device_info *info = calloc(1, sizeof *info);
        snprintf(product, sizeof product, "USB IO Board %d", board.model);
        info->path = strdup(board.path);
        info->vendor_id = vendor_id;
        info->product_id = product_id;
        info->serial_number = wide(board.serial);
        info->manufacturer_string = wide("Stand-in");
        info->product_string = wide(product);
        *last = info;
        last = &info->next;
    }
    fclose(file);
    return first;
}

void hid_free_enumeration(struct hid_device_info *devs)
{
    while (devs) {
        struct hid_device_info *next = devs->next;
        free(devs->path);
        free(devs->serial_number);
        free(devs->manufacturer_string);
        free(devs->product_string);
        free(devs);
        devs = next;
    }
}

hid_device *hid_open_path(const char *path)
{
    struct board board;
    hid_device *device;
    if (!find_board(path, &board))
        return NULL;
    device = calloc(1, sizeof *device);
    snprintf(device->path, sizeof device->path, "%s", path);
    device->last_ping = now();
    return device;
}

int hid_read_timeout(hid_device *device, unsigned char *data, size_t length, int milliseconds)
{
    unsigned char report[68];
    struct board board;
    int size = 0;
    (void)milliseconds;
    if (!device || !find_board(device->path, &board))
        return -1;
    pthread_mutex_lock(&lock);
    check_timeout(device, &board);
    if (device->triggered)
        memset(board.outputs, 0, sizeof board.outputs);
    memcpy(report, board.outputs, board.output_count);
    size += board.output_count;
    memcpy(report + size, board.inputs, board.input_count);
    size += board.input_count;
    report[size++] = (unsigned char)board.reset_seconds;
    report[size++] = (board.reset_seconds > 0) | device->triggered << 1 | (board.sequence != 0) << 2;
    pthread_mutex_unlock(&lock);
    if ((size_t)size > length)
        size = (int)length;
    memcpy(data, report, size);
    return size;
}

int hid_write(hid_device *device, const unsigned char *data, size_t length)
{
    struct board board;
    if (!device || !find_board(device->path, &board))
        return -1;
    if (length >= 2 && data[0] == 0x00 && data[1] == 0x01) {
        pthread_mutex_lock(&lock);
        check_timeout(device, &board);
        device->last_ping = now();
        pthread_mutex_unlock(&lock);
    }
    return (int)length;
}
