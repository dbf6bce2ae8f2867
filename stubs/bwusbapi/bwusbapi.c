/* Stand-in for the card encoder's library bwusbapi.dll: no encoder is attached to this machine.
   It holds one card in memory for the life of the process. Both buffers are 100 bytes. */
#include <stdio.h>
#include <string.h>

#define BUFFER_SIZE 100

static int written = 0;
static unsigned int card_number = 0;
static unsigned char card_data[BUFFER_SIZE];
static unsigned char card_rooms[BUFFER_SIZE];

int dev_openbuzz(int cardType)
{
    /* Standard output carries JSON-RPC, so the buzz goes to standard error. */
    fprintf(stderr, "bwusbapi stand-in: buzz (card type %d)\n", cardType);
    return 0;
}

int bw893_wrkey(int F_Sec, unsigned char *CRDINFO, unsigned char *Rooms)
{
    char number[9];
    if (F_Sec < 0 || F_Sec > 15)
        return 5;
    memcpy(card_data, CRDINFO, BUFFER_SIZE);
    memcpy(card_rooms, Rooms, BUFFER_SIZE);
    written = 1;
    snprintf(number, sizeof number, "%08u", ++card_number);
    memcpy(CRDINFO, number, 8);
    return 0;
}

int bw893_rdkey(int F_Sec, unsigned char *CRDINFO, unsigned char *Rooms)
{
    char number[9];
    if (F_Sec < 0 || F_Sec > 15)
        return 5;
    if (!written)
        return 52;
    memcpy(CRDINFO, card_data, 30);
    snprintf(number, sizeof number, "%08u", card_number);
    memcpy(CRDINFO + 30, number, 8);
    memcpy(Rooms, card_rooms, BUFFER_SIZE);
    return 0;
}
