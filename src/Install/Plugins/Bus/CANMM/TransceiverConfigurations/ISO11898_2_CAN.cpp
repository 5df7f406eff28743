/* ISO11898_2_CAN: C module of the on-board ISO 11898-2 high-speed CAN transceiver. */
#include "ISO11898_2_CAN.h"
