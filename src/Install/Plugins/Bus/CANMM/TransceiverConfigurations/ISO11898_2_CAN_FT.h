/* ISO11898_2_CAN_FT: C module of the on-board ISO 11898-2 high-speed CAN with feed-through transceiver. */
#ifndef ISO11898_2_CAN_FT_H
#define ISO11898_2_CAN_FT_H

#endif
